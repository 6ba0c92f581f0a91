/*
 * Swaps the running scene tree to the editor-assigned main menu or game level scene file, or
 * reloads the current scene.
 */
using Godot;

namespace Quavelia.PoniesVsZebras.Tools;

public partial class SceneManager : Node
{
	[Export(PropertyHint.File)]
	private string mainMenu;

	[Export(PropertyHint.File)]
	private string gameLevel;

	public void ChangeToGame() => GetTree().ChangeSceneToFile(gameLevel);
	
	public void ChangeToMainMenu() => GetTree().ChangeSceneToFile(mainMenu);

	public void ReloadCurrentScene() => GetTree().ReloadCurrentScene();
}
