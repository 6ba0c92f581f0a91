/*
 * Godot resource pairing a zebra type with minimum and maximum per-wave counts; ZebraPreview reads
 * only the type and minimum.
 */
using Godot;
using Quavelia.PoniesVsZebras.Game.Zebras.Data;

namespace Quavelia.PoniesVsZebras.Game.Zebras
{
	[GlobalClass]
	public partial class ZebraSpawnData : Resource
	{
		[Export] private ZebraData zebra;
		[Export] private int amountInWaveMin;
		[Export] private int amountInWaveMax;

		public ZebraData Zebra { get => zebra; set => zebra = value; }
		public int AmountInWaveMin { get => amountInWaveMin; set => amountInWaveMin = value; }
		public int AmountInWaveMax { get => amountInWaveMax; set => amountInWaveMax = value; }
	}
}
