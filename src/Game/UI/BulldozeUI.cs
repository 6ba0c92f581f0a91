/*
 * Pressing this button turns bulldoze mode on in the shared pony selection data; nothing here
 * turns it off.
 */
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.UI
{
	public partial class BulldozeUI : Button
	{
		[Export] private PonySelectionData selectionData;

		public override void _EnterTree()
		{
			ButtonDown += SetBulldozeMode;
		}

		public override void _ExitTree()
		{
			ButtonDown -= SetBulldozeMode;
		}

		private void SetBulldozeMode()
		{
			selectionData.BulldozeMode = true;
		}
	}
}
