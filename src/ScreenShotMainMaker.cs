/*
 * Screenshot maker that hides the main character while capturing and restores its earlier active
 * state after the snap, without raising the base taken event.
 */
using UnityEngine;

public class ScreenShotMainMaker : ScreenshotMaker
{
    public GameObject mainCharacter;
    private bool mainCharacterActive;

    public override void MakeScreenshot()
    {
        base.MakeScreenshot();
        mainCharacterActive = mainCharacter.activeSelf;
        mainCharacter.gameObject.SetActive(false);
    }

    protected override void AfterSnap()
    {
        mainCharacter.gameObject.SetActive(mainCharacterActive);
    }
}
