/*
 * Builds the card row shown before a level and keeps PonySelectionData.SelectedPonies as the set
 * those cards toggle. GenerateUI clears the selection and adds one card for each start-unlocked
 * pony, then each unlocked one, and each press runs Toggle on a copy of the array.
 */
using System.Collections.Generic;
using Godot;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.UI;

/// <summary>
/// The choice before the level: one card for each unlocked pony, pressing one adds it to or
/// takes it out of the selection.
/// </summary>
public partial class PonySelectionUI : Control
{
    [Export] private PackedScene cardPrefab;

    public void GenerateUI()
    {
        var data = PonySelectionData.Instance;
        data.SelectedPonies = new PonyData[] { };
        var unlocked = new List<PonyData>(data.startUnlockedPonies);
        unlocked.AddRange(data.unlockedPonies);

        for (int i = 0; i < unlocked.Count; i++)
        {
            PonyData pony = unlocked[i];
            var card = cardPrefab.Instantiate<PlacePonyCardUI>();
            AddChild(card);
            card.Position = new Vector2(i * card.Size.X, 0);
            card.SetCard(i, pony, () => Toggle(card, pony));
        }
    }

    private void Toggle(PlacePonyCardUI card, PonyData pony)
    {
        var data = PonySelectionData.Instance;
        var selected = new List<PonyData>(data.SelectedPonies);
        // A successful Remove means the pony was already chosen, so its card loses the tint;
        // otherwise the pony joins, tinted green, only while the selection is under
        // maxPoniesSelected, and a press on a full selection changes nothing.
        if (selected.Remove(pony))
            card.Modulate = new Color(1, 1, 1);
        else if (selected.Count < data.maxPoniesSelected)
        {
            selected.Add(pony);
            card.Modulate = new Color(0.6f, 1f, 0.6f);
        }
        data.SelectedPonies = selected.ToArray();
    }
}
