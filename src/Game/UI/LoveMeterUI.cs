/*
 * Copies the love balance into a label on every frame, so the display follows each change.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Game.UI; 

public partial class LoveMeterUI : Control {
	[Export]public Love love;
	[Export]public Label loveAmountText;
	
	public override void _Process(double delta) {
		loveAmountText.Text = love.totalLoveBalance.ToString();
	}
}
