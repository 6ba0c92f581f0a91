/*
 * Quits the game on any frame in which Escape and Shift are both held.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Tools
{
    public partial class Quitter : Node2D
    {
        public override void _Process(double delta)
        {
            if (Input.IsKeyPressed(Key.Escape) && Input.IsKeyPressed(Key.Shift))
            {
                GetTree().Quit();
            }
        }
    }
}
