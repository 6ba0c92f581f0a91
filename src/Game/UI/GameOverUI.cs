/*
 * Shows a game-over panel when the level state raises its lose event. It plays a sound and scales
 * the panel up from nothing. Its two buttons either reload the current scene or go to the main
 * menu.
 */
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.UI
{
    public partial class GameOverUI : Control
    {
        [Export]
        private Button restartButton;
        [Export]
        private Button mainMenubutton;
        [Export]
        private Control panel;
        [Export]
        private AudioStreamPlayer2D gameOverAudio;
        [Export]
        private SceneManager sceneManager;
        // Called when the node enters the scene tree for the first time.
        public override void _Ready()
        {
            // Starts hidden so it only appears once the lose event fires.
            Hide();
            restartButton.ButtonUp += Restart;
            mainMenubutton.ButtonUp += LoadMainMenu;
            LevelState.GameLoseEvent += Lost;
        }

        public override void _ExitTree()
        {
            // The event is reached through the type, so unsubscribing stops it from calling this
            // node after it leaves the tree.
            LevelState.GameLoseEvent -= Lost;
        }

        private void Lost()
        {
            gameOverAudio.Play();
            Show();
            // Resetting scale to zero before the half-second Back-transition tween makes the panel
            // pop in, slightly overshooting, on every loss.
            panel.Scale = Vector2.Zero;
            Tween t = panel.CreateTween();
            t.TweenProperty(panel, "scale", Vector2.One, 0.5f)
                .SetTrans(Tween.TransitionType.Back);
        }

        // Called every frame. 'delta' is the elapsed time since the previous frame.
        public override void _Process(double delta)
        {
        }

        private void Restart()
        {
            sceneManager.ReloadCurrentScene();
        }

        private void LoadMainMenu()
        {
            sceneManager.ChangeToMainMenu();
        }
    }
}
