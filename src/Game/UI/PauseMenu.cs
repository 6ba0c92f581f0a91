/*
 * Shows and hides a pause overlay when Escape or Enter is pressed, and ties pausing to that
 * visibility. Showing it saves the music position, stops the music and sets the engine time scale
 * to zero; hiding it plays the music from the saved position and restores normal time. The buttons
 * resume, reload the scene, open the main menu or quit.
 */
using Godot;
using Quavelia.PoniesVsZebras.Tools;
using Quavelia.PoniesVsZebras.Game.Ponies.Data;

namespace Quavelia.PoniesVsZebras.Game.UI;

public partial class PauseMenu : Control
{
    [Export] private AudioStreamPlayer music;
    [Export] private Button resumeButton, quitButton, restartButton, mainMenubutton;
    [Export] private Control panel;
    [Export] private SceneManager sceneManager;

    //Inputs
    private bool isPressed, wasPressed;
    private float playback;

    public override void _Ready()
    {
        Hide();
        resumeButton.ButtonUp += Resume;
        restartButton.ButtonUp += Restart;
        quitButton.ButtonUp += Quit;
        mainMenubutton.ButtonUp += LoadMainMenu;
        VisibilityChanged += PauseMenu_VisibilityChanged;
    }

    private void PauseMenu_VisibilityChanged()
    {
        if (Visible)
        {
            playback = music.GetPlaybackPosition();
            music.Stop();
        }
        else
            music.Play(playback);
        Engine.TimeScale = Visible ? 0f : 1.0f;
    }

    public override void _ExitTree()
    {
        // Resets the global time scale so that leaving the scene while the menu is shown does not
        // keep time frozen.
        Engine.TimeScale = 1.0f;
    }

    public override void _Process(double delta)
    {
        isPressed = Input.IsKeyPressed(Key.Escape) || Input.IsKeyPressed(Key.Enter);
        // Acts only on the frame a key goes down, so holding it down does not toggle the menu on
        // every frame.
        if (isPressed && !wasPressed)
        {
            if (!Visible) Show();
            else Hide();
        }
        wasPressed = isPressed;
    }

    private void Resume()
    {
        Hide();
    }

    private void Restart()
    {
        sceneManager.ReloadCurrentScene();
    }

    private void LoadMainMenu()
    {
        sceneManager.ChangeToMainMenu();
    }

    private void Quit()
    {
        GetTree().Quit();
    }
}
