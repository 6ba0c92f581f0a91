/*
 * Main menu that wires each exported button's ButtonUp signal to a handler. Quit closes the scene
 * tree, and Start shows the loading screen and then switches to the game through the scene
 * manager.
 */
using Godot;
using Quavelia.PoniesVsZebras.Game;
using Quavelia.PoniesVsZebras.Tools;

public partial class MainMenuUI : Node
{
    [Export] private Button startButton;
    [Export] private Button continueButton;
    [Export] private Button optionButton;
    [Export] private Button quitButton;
    [Export] private LevelState state;
    [Export] private Control loadingScreen;
    [Export] private SceneManager sceneManager;

    public override void _Ready()
    {
        startButton.ButtonUp += StartButton_ButtonUp;
        continueButton.ButtonUp += ContinueButton_ButtonUp;
        optionButton.ButtonUp += OptionButton_ButtonUp;
        quitButton.ButtonUp += QuitButton_ButtonUp;
    }

    private void QuitButton_ButtonUp()
    {
        GetTree().Quit();
    }

    private void OptionButton_ButtonUp()
    {
    }

    private void ContinueButton_ButtonUp()
    {
    }

    private void StartButton_ButtonUp()
    {
        loadingScreen.Show();
        // The tween is bound to this node, so the two-second wait runs before ChangeToGame, and
        // the loading screen stays visible during that time.
        var tween = CreateTween();
        tween.TweenInterval(2);
        tween.TweenCallback(Callable.From(() => sceneManager.ChangeToGame()));
    }
}
