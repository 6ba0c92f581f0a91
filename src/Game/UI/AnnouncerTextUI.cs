/*
 * Pops up announcer text: a three-word intro whenever this control's visibility changes, and a
 * banner when WaveManager reports a large wave.
 */
namespace Quavelia.PoniesVsZebras.Game.UI;

using Quavelia.PoniesVsZebras.Game.Zebras;
using Godot;

public partial class AnnouncerTextUI : Control
{
	[Export]
	private Label label;

    public override void _EnterTree() 
	{
		VisibilityChanged += AnnouncerTextUI_VisibilityChanged;
		label.Visible = false;
		WaveManager.WaveStarted += NewWaveStarted;
    }
    public override void _ExitTree()
    {
		// WaveStarted is static, so unsubscribing here stops the event from holding this node
		// after it leaves the tree.
		WaveManager.WaveStarted -= NewWaveStarted;
        VisibilityChanged -= AnnouncerTextUI_VisibilityChanged;
    }

    private void AnnouncerTextUI_VisibilityChanged()
    {
		ShowTextWithAnim(new []{"Protect", "That", "Snowpity"}, 2f);
    }

    public void NewWaveStarted(WaveDefinition wave)
	{
		if (wave.LargeWave)
		{
			ShowTextWithAnim(new []{"A Dazzle Of Zebras Approaches"}, 5);
		}
	}

	private void ShowTextWithAnim(string[] text, float seconds)
	{
		label.Visible = true;
		label.Text = text[0];
		label.Scale = Vector2.Zero;
		label.Modulate = new Color(1, 1, 1, 0);
		// Steps run together unless Chain() is called. For the intro, the words switch at 1.0s and
		// 1.5s, and the trailing interval runs beside the last switch, so the label hides at 3.5s.
		var tween = CreateTween().SetParallel();
		tween.TweenProperty(label, "scale", Vector2.One, .5f).SetTrans(Tween.TransitionType.Back);
		tween.TweenProperty(label, "modulate", new Color(1, 1, 1, 1), .5f).SetTrans(Tween.TransitionType.Back);

		for (int i = 1; i < text.Length; i++)
		{
			int index = i;
			tween.Chain().TweenInterval(0.5);
			tween.Chain().TweenCallback(Callable.From(() => {label.Text = text[index];}));
		}
		
		tween.TweenInterval(seconds);
        tween.Chain().TweenCallback(Callable.From(() => {label.Visible = false;}));
	}
}
