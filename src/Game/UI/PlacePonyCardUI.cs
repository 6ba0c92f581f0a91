/*
 * A card button that places a pony through the callback given to SetCard, which also sets its
 * price, cooldown and index. The card disables and greys itself while the Love balance is below
 * the price. Each frame it scales a cooldown overlay from the shared placement timers, and presses
 * are ignored while that overlay is showing. Without a Love reference, the balance and cooldown
 * checks are skipped.
 */
using System;
using Godot;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.UI;

public partial class PlacePonyCardUI : Button
{
    [Export] private TextureRect ponyImageUI;
    [Export] private ColorRect cooldownUI;
    [Export] private Label ponyCostText;
    [Export] private Love love;

    private Action callback;
    private int price;

    //Cooldown vars
    private int index;
    private float cooldown;
    private bool onCooldown;
    private float timeSince = 0f;

    public override void _EnterTree()
    {
        ButtonDown += SetPony;
        if (love != null)
            love.BalanceChangeEvent += Love_BalanceChangeEvent;
    }

    public override void _ExitTree()
    {
        ButtonDown -= SetPony;
        if (love != null)
            love.BalanceChangeEvent -= Love_BalanceChangeEvent;
    }

    private void Love_BalanceChangeEvent(int change)
    {
        Disabled = love.totalLoveBalance < price;
        Modulate = Disabled ? new Color(0.6f, 0.6f, 0.7f, 0.9f) : new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }

    public void SetCard(int index, PonyData data, Action callback)
    {
        this.index = index;
        this.cooldown = data.Cooldown;
        this.price = data.Price;
        this.ponyImageUI.Texture = data.UiImage;
        this.ponyCostText.Text = data.Price.ToString();
        this.callback = callback;
        if (love != null)
            Love_BalanceChangeEvent(0);
    }

    private void SetPony()
    {
        if (!onCooldown || love == null)
            callback();
    }

    public override void _Process(double delta)
    {
        if (love != null)
        {
            // For example, with cooldown 5, ScaledPlacementTime 12 and TimeSincePlacement[index]
            // 10, factor is 1 - 2/5 = 0.6, so the overlay is at 60% height and the card stays on
            // cooldown until factor reaches 0.
            float factor = 1.0f - (PonySelectionData.Instance.ScaledPlacementTime - PonySelectionData.Instance.TimeSincePlacement[index]) / cooldown;
            cooldownUI.Scale = new Vector2(1, Mathf.Max(factor, 0));
            onCooldown = factor > 0;
        }
    }
}
