/*
 * Godot resource holding the packed scene that ZebraPreview loads and instantiates for a zebra
 * type.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Game.Zebras.Data
{
	[GlobalClass]
	public partial class ZebraData : Resource
	{
		[Export] private PackedScene prefab;
		public PackedScene Prefab { get => prefab; set => prefab = value; }
	}
}
