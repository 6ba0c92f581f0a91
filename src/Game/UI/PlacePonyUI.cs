using Godot;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.UI;

/// <summary>
/// The in-game card bar: one card for each selected pony, pressing one picks that pony for
/// placement.
/// </summary>
public partial class PlacePonyUI : Control
{
    [Export] private PackedScene cardPrefab;

    public void CreateUI()
    {
        var data = PonySelectionData.Instance;
        for (int i = 0; i < data.SelectedPonies.Length; i++)
        {
            int index = i;
            PonyData pony = data.SelectedPonies[i];
            var card = cardPrefab.Instantiate<PlacePonyCardUI>();
            AddChild(card);
            card.Position = new Vector2(i * card.Size.X, 0);
            card.SetCard(index, pony, () =>
            {
                data.SelectedPony = pony;
                data.SelectedPonyIndex = index;
            });
        }
    }
}
