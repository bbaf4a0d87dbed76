/*
 * Describes the level entry window in the Game group and hands it the level number and whether it
 * was opened from a game.
 */
using UnityEngine;

public class LevelEntryStarter : IWindowStarter {
    bool fromGame;
    int levelNumber = 1;

    /// <summary>
    /// This constructor leaves fromGame false.
    /// </summary>
    public LevelEntryStarter(int levelNumber) {
        this.levelNumber = levelNumber;
    }

    public LevelEntryStarter(int levelNumber, bool fromGame) {
        this.levelNumber = levelNumber;
        this.fromGame = fromGame;
    }

    public string GetGroup() {
        return "Game";
    }

    public string GetName() {
        return "LevelEntryWindow";
    }

    /// <summary>
    /// Expects a LevelEntryView; any other view makes the as-cast null and the assignment throw.
    /// </summary>
    public void SetupModels(ViewController viewController) {
        (viewController as LevelEntryView).levelNumber = levelNumber;
        (viewController as LevelEntryView).fromGame = fromGame;
    }
}
