/*
 * Names the level failed window in the Game group and passes no models to the view.
 */
using UnityEngine;

public class LevelFailedStarter : IWindowStarter {
    public string GetGroup() {
        return "Game";
    }

    public string GetName() {
        return "LevelFailedWindow";
    }

    public void SetupModels(ViewController viewController) {

    }
}
