/*
 * Holds one level's data as a Godot resource that the editor can fill in: title, subtitle, intro
 * time, wave definitions and the pony data unlocked on a win.
 */
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Game.Zebras;
using Godot;

namespace Quavelia.PoniesVsZebras.Game;

[GlobalClass]
public partial class Level : Resource
{
    [Export] private string name;
    [Export] private string subTitle;

    [Export] private int introTime;
    [Export] private WaveDefinition[] waves;
    [Export] private PonyData[] unlocksOnWin;

    public WaveDefinition[] Waves { get => waves; set => waves = value; }
    public string Name { get => name; set => name = value; }
    public int IntroTime { get => introTime; set => introTime = value; }
    public string SubTitle { get => subTitle; set => subTitle = value; }

    /// <summary>
    /// The setters replace whole arrays, but the getters hand out the stored arrays themselves, so
    /// editing an element changes this resource.
    /// </summary>
    public PonyData[] UnlocksOnWin { get => unlocksOnWin; set => unlocksOnWin = value; }
}
