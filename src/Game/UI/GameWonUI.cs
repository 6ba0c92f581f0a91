/*
 * Shows the win panel when the level state raises its win event. It adapts the title and the
 * next-level button to whether this was the last level, and shows images of up to two ponies the
 * level unlocks. The next-level button advances the level state and reloads the scene. Restart
 * reloads the scene unchanged, and the menu button advances the level state and goes to the main
 * menu.
 */
using Quavelia.PoniesVsZebras.Game.Ponies.Data;
using Quavelia.PoniesVsZebras.Tools;
using Godot;

namespace Quavelia.PoniesVsZebras.Game.UI
{
    public partial class GameWonUI : Control
    {
        [Export]
        private LevelState levelState;
        [Export]
        private Button nextLevelButton;
        [Export]
        private Button restartButton;
        [Export]
        private Button mainMenubutton;
        [Export]
        private Label levelWonText;
        [Export]
        private Control panel;
        [Export]
        private Control unlockPanel;
        [Export]
        private TextureRect unlock1;
        [Export]
        private TextureRect unlock2;
        [Export]
        private AudioStreamPlayer2D winAudio;
        [Export]
        private SceneManager sceneManager;


        // Called when the node enters the scene tree for the first time.
        public override void _Ready()
        {
            Hide();
            nextLevelButton.ButtonUp += NextLevel;
            restartButton.ButtonUp += Restart;
            mainMenubutton.ButtonUp += LoadMainMenu;
            LevelState.GameWinEvent += Win;
        }

        public override void _ExitTree()
        {
            // The win event is reached through the type, so it must be unsubscribed when this node
            // leaves the tree.
            LevelState.GameWinEvent -= Win;
        }

        private void Win()
        {
            // On the last level the next-level button is hidden and the title reads GAME WON
            // instead of LEVEL WON.
            bool isLast = levelState.IsLastLevel();

            nextLevelButton.Visible = !isLast;
            levelWonText.Text = isLast ? "GAME WON" : "LEVEL WON";

            winAudio.Play();
            Show();
            panel.Scale = Vector2.Zero;
            Tween t = panel.CreateTween();
            t.TweenProperty(panel, "scale", Vector2.One, 0.5f)
                .SetTrans(Tween.TransitionType.Back);

            // With no unlocks the panel is hidden. Otherwise it is shown once any UnlockedPony
            // call for the level's unlocks returns true.
            if (levelState.CurrentLevel.UnlocksOnWin.Length == 0)
                unlockPanel.Hide();

            for (int i = 0; i < levelState.CurrentLevel.UnlocksOnWin.Length; i++)
            {
                if (PonySelectionData.Instance.UnlockedPony(levelState.CurrentLevel.UnlocksOnWin[i]))
                {
                    unlockPanel.Show();
                    // Only two image slots exist: entries at index 0 and 1 fill unlock1 and
                    // unlock2, and any later unlocks get no image.
                    if (i == 0)
                        unlock1.Texture = levelState.CurrentLevel.UnlocksOnWin[i].UiImage;
                    else if (i == 1)
                        unlock2.Texture = levelState.CurrentLevel.UnlocksOnWin[i].UiImage;
                }
            }
        }

        private void NextLevel()
        {
            // The level state is advanced before the reload, so the scene is reloaded after the
            // level has moved on.
            levelState.NextLevel();
            sceneManager.ReloadCurrentScene();
        }

        private void Restart()
        {
            sceneManager.ReloadCurrentScene();
        }

        private void LoadMainMenu()
        {
            // As in NextLevel, the level state is advanced before leaving, here for the main menu.
            levelState.NextLevel();
            sceneManager.ChangeToMainMenu();
        }
    }
}
