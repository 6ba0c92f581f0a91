/*
 * Runs the start of a level. Unless noSequence is set, it shows the level title, pans the camera
 * to the zebra focus point and slides in the pony selection UI. When the submit button is
 * released, it builds the placement cards, pans the camera back to the origin and enables waves
 * and lane protectors. With noSequence set, every pony is selected and play starts at once. Tween
 * chains order the stages so each one begins after the previous animation ends.
 */
using Quavelia.PoniesVsZebras.Game.LaneProtector;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.Ponies.Runtime;
using Quavelia.PoniesVsZebras.Game.UI;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Godot;

namespace Quavelia.PoniesVsZebras.Game;

public partial class LevelStartSequence : Node
{
    [Export] Camera2D cam;
    [Export] LevelState levelState;
    [Export] ItemPlacement placement;
    [Export] Control gameUI;
    [Export] Control selectionUI;
    [Export] Label levelLabel;
    [Export] WaveManager waveManager;
    [Export] LaneProtectorSpawner laneProtectors;
    [Export] Button submitSelectionButton;
    [Export] Node2D camFocusZebra;
    [Export] PlacePonyUI placeCardUI;
    /// <summary>
    /// When true, _Ready skips the title, camera pans and selection screen.
    /// </summary>
    [Export] bool noSequence;
    
    public override void _Ready()
    {
        if (!noSequence)
            ShowLevelAndZebras();
        else
        {
            PonySelectionData.Instance.SelectedPonies = PonySelectionData.Instance.allPonies;
            // One timer slot per selected pony, so the array must be created after SelectedPonies
            // is assigned.
            PonySelectionData.Instance.TimeSincePlacement = new float[PonySelectionData.Instance.SelectedPonies.Length];
            gameUI.Show();
            placeCardUI.CreateUI();
            waveManager.disabled = false;
            levelLabel.Visible = false;
            laneProtectors.EnableLaneProtectors();
        }
        
    }
    
    public override void _EnterTree()
    {
        // Subscribing here and unsubscribing in _ExitTree pairs the handler with the node's time
        // in the tree.
        submitSelectionButton.ButtonUp += SubmitSelectionButton_ButtonUp;
    }
    
    public override void _ExitTree()
    {
        submitSelectionButton.ButtonUp -= SubmitSelectionButton_ButtonUp;
    }
    
    private void SubmitSelectionButton_ButtonUp()
    {
        GoToLevelAndStart();
        // Disabling the button stops a second release from restarting the return tween and
        // rebuilding the cards.
        submitSelectionButton.Disabled = true;
    }
    
    private void ShowLevelAndZebras()
    {
        // Puts the selection UI 360 pixels above the focus point, because ShowSelectionUI later
        // slides it down onto that point.
        selectionUI.GlobalPosition = camFocusZebra.GlobalPosition + Vector2.Up * 360;
        gameUI.Hide();
        selectionUI.Hide();
        levelLabel.Text = $"Level: {levelState.CurrentLevel.Name}\n{levelState.CurrentLevel.SubTitle}";
        levelLabel.Visible = true;
        // The tween waits 1 second, then moves the camera and fades the label together over 2
        // seconds, then waits 1 more second. The selection UI therefore appears about 4 seconds
        // in.
        var tween = cam.CreateTween().SetParallel();
        tween.TweenInterval(1);
        tween.Chain().TweenProperty(cam, "position", camFocusZebra.GlobalPosition, 2).SetTrans(Tween.TransitionType.Cubic);
        tween.TweenProperty(levelLabel, "modulate", new Color(0, 0, 0, 0), 2).SetTrans(Tween.TransitionType.Cubic);
        tween.Chain().TweenInterval(1);
        tween.Chain().TweenCallback(Callable.From(ShowSelectionUI));
    }
    
    private void ShowSelectionUI()
    {
        levelLabel.Visible = false;
        selectionUI.Show();
        ((PonySelectionUI)selectionUI).GenerateUI();
        var tween = cam.CreateTween();
        tween.TweenProperty(selectionUI, "position", camFocusZebra.GlobalPosition, 1).SetTrans(Tween.TransitionType.Cubic);
        tween.TweenInterval(.1f);
       
    }
    
    private void GoToLevelAndStart()
    {
        // Sizes the timers to the final selection before the cards are built from it.
        PonySelectionData.Instance.TimeSincePlacement = new float[PonySelectionData.Instance.SelectedPonies.Length];
        placeCardUI.CreateUI();
        var tween = cam.CreateTween().SetParallel();
        // The UI moves 360 pixels up from where it is, which undoes the slide-in. The camera
        // returns to the origin at the same time, and gameplay starts 2 seconds after both finish.
        tween.TweenProperty(selectionUI, "position", Vector2.Up * 360, 1).AsRelative().SetTrans(Tween.TransitionType.Cubic);
        tween.TweenProperty(cam, "position", Vector2.Zero, 2).SetTrans(Tween.TransitionType.Cubic);
        tween.Chain().TweenCallback(Callable.From(selectionUI.Hide));
        tween.Chain().TweenInterval(2);
        tween.Chain().TweenCallback(Callable.From(ShowGameUI));
    }
    
    private void ShowGameUI()
    {
        gameUI.Show();
        // Waves start only here, after the camera has settled.
        waveManager.disabled = false;
        laneProtectors.EnableLaneProtectors();
    }
}
