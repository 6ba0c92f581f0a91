/*
 * Holds the shared state for choosing and placing ponies: the cursor position, validity flags,
 * bulldoze mode, the chosen loadout, and a 2D array that maps grid tiles to placed pony instances.
 * InitWithGrid must run first, because it sizes that array from the grid's tile counts and
 * publishes the object through the static Instance. SetInstance and the GetInstance overloads turn
 * world positions into tile indices through the grid, and placing or removing a pony raises events
 * for listeners. The position, validity, bounds and mode setters raise notification events.
 */
using Godot;
using System;
using Quavelia.PoniesVsZebras.Game.Grid;
using System.Collections.Generic;

namespace Quavelia.PoniesVsZebras.Game.Ponies.Data
{
[GlobalClass]
public partial class PonySelectionData : Resource
{
	/// <summary>
	/// Set by InitWithGrid and null until that runs.
	/// </summary>
	public static PonySelectionData Instance;

	public event SelectionUpdated SelectionUpdateEvent; //Notify everything that the selection data has changed
	public event SelectionUpdated ValidationChanged;

	public event RuntimeDataChanged PlacementEvent; //ponies get placed
	public event RuntimeDataChanged RemovalEvent; //ponies get removed
	public event SelectionUpdated ModeChanged;


	public bool BulldozeMode
	{
		get { return bulldozeMode; }
		// Raises ModeChanged on every set, even when the value is unchanged. InitWithGrid writes
		// the field directly, so its reset raises no event.
		set { bulldozeMode = value; ModeChanged?.Invoke(); }
	}
	

	/// <summary>
	/// Valid and InBounds raise the same ValidationChanged event, so a listener cannot tell from
	/// the event alone which of the two changed.
	/// </summary>
	public bool Valid
	{
		get { return valid; }
		set { valid = value; ValidationChanged?.Invoke(); }
	}
	
	public bool InBounds
	{
		get { return inBounds; }
		set { inBounds = value; ValidationChanged?.Invoke(); }
	}
	[Export] private bool valid;
	[Export] private bool inBounds;
	[Export] private bool bulldozeMode;

	public Vector2 Position
	{
		get { return position; }
		// Raises SelectionUpdateEvent on every set, even when the position is the same.
		set { position = value; SelectionUpdateEvent?.Invoke(); }
	}
	
	[Export] private Vector2 position;	

	public PonyInstance HoveringPony
	{
		get { return hoveringPony; }
		set { hoveringPony = value; }
	}

	public PonyData SelectedPony
	{
		get { return selectedPony; }
		set { selectedPony = value; }
	}

	public PonyData[] SelectedPonies
	{
		get { return selectedPonies; }
		set { selectedPonies = value; }
	}
	
	public float[] TimeSincePlacement
	{
		get { return timeSincePlacement; }
		set { timeSincePlacement = value; }
	}
	
	public int SelectedPonyIndex
	{
		get { return selectedPonyIndex; }
		set { selectedPonyIndex = value; }
	}
	
	public float ScaledPlacementTime
	{
		get { return scaledPlacementTime; }
		set { scaledPlacementTime = value; }
	}
	
	[Export] public int maxPoniesSelected = 6;

	[Export] public PonyData[] startUnlockedPonies;
	[Export] public PonyData[] allPonies;
	public List<PonyData> unlockedPonies = new List<PonyData>();

	private PonyData[] selectedPonies = new PonyData[] { };
	private float[] timeSincePlacement;
	private float scaledPlacementTime;
	private PonyData selectedPony;
	private int selectedPonyIndex = 0;
	private PonyInstance hoveringPony;
	
	/// <summary>
	/// Indexed [x, y] by tile index, and a null entry marks an empty tile.
	/// </summary>
	private PonyInstance[,] gridInstances;
	private Grid2D currentGrid;

	public void InitWithGrid(Grid2D grid)
	{
		currentGrid = grid;
		// For example, a grid with 9 by 5 tiles gives valid indices 0..8 and 0..4.
		gridInstances = new PonyInstance[grid.Tiles.X, grid.Tiles.Y];
		bulldozeMode = false;
		//there will be an only (At all) instance of PonySelectionData, other Nodes can access it directly via this static
		Instance = this;
	}

	public bool SetInstance(PonyInstance instance,Vector2 worldPos)
	{
		//Validate that instance is actually being placed on the correct grid
		
		if(currentGrid==null)
		{
			GD.PrintErr("Trying set data while not providing a grid to operate on!");
			return false;
		}
		Vector2I index;
		// A position outside the grid makes GetIndex return false, so nothing changes and the
		// method returns false.
		if(currentGrid.GetIndex(worldPos,out index))
		{
			// Null means removal. The occupant is read first so that RemovalEvent receives it,
			// which may be null if the tile was empty.
			if(instance==null)
			{
				instance = GetInstance(index);
				SetPonyOnPos(null,index);
				RemovalEvent?.Invoke(instance);
				return true;
			}
			// Overwrites any existing occupant without raising RemovalEvent for it.
			SetPonyOnPos(instance,index);
			PlacementEvent?.Invoke(instance);
			return true;
		}

		return false;
	}

	//based on world position
	public PonyInstance GetInstance(Vector2 worldPos)
	{
		Vector2I index;
		if(this.currentGrid==null)
		{
			GD.PrintErr("Trying set data while not providing a grid to operate on!");
			return null;
		}

		
		if(currentGrid!= null && currentGrid.GetIndex(worldPos,out index))
		{
			return gridInstances[index.X,index.Y];
		}
		return null;
	}

	//based on Index
	public PonyInstance GetInstance(Vector2I index)
	{
		if(this.currentGrid==null)
		{
			GD.PrintErr("Trying set data while not providing a grid to operate on!");
			return null;
		}


		// There is no bounds check here, so the index must lie within the grid's tile counts.
		return gridInstances[index.X,index.Y];
	}

	public PonyInstance GetPonyOnPos(Vector2 pos)
	{
		Vector2I index;
		// Uses currentGrid without a null check, so InitWithGrid must have run first.
		if(currentGrid.GetIndex(pos,out index))
		{
			if(gridInstances[index.X,index.Y]!=null)
			{
				return gridInstances[index.X,index.Y];
			}
		}
		return null;
	}

	private void SetPonyOnPos(PonyInstance instance,Vector2 pos)
	{
		Vector2I index;

		// Positions outside the grid are ignored silently.
		if(currentGrid.GetIndex(pos,out index))
		{
			GD.Print($"placed on {index}");
			SetPonyOnPos(instance,index);
		}


	}

	private void SetPonyOnPos(PonyInstance instance,Vector2I index)
	{
		gridInstances[index.X,index.Y] = instance;
	}


	public bool UnlockedPony(PonyData data)
	{
		// List.Contains compares entries using PonyData's default equality.
		return unlockedPonies.Contains(data);
	}

	public delegate void RuntimeDataChanged(PonyInstance item);
	public delegate void SelectionUpdated();
}
}
