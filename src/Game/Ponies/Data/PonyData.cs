using Godot;

namespace Quavelia.PoniesVsZebras.Game.Ponies.Data
{
	[GlobalClass]
	public partial class PonyData : Resource
	{
		[Export] private int price;
		/// <summary>
		/// The res:// path of the pony's scene, loaded when the pony is placed.
		/// </summary>
		[Export(PropertyHint.File)] private string prefab;
		[Export] private Texture2D sprite;
		[Export] private Texture2D uiImage;
		[Export] private float cooldown;

		public int Price { get => price; set => price = value; }
		public string Prefab { get => prefab; set => prefab = value; }
		public Texture2D Sprite { get => sprite; set => sprite = value; }
		public Texture2D UiImage { get => uiImage; set => uiImage = value; }
		public float Cooldown { get => cooldown; set => cooldown = value; }
	}
}
