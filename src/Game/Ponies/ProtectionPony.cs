using Godot;
using Array = Godot.Collections.Array;

namespace Quavelia.PoniesVsZebras.Game.Ponies;

public partial class ProtectionPony : PonyInstance
{
	
}
