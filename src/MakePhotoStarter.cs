/*
 * Opens MakePhotoWindow in the Game group and passes it the screenshot's file path and result
 * texture from the given ScreenshotMaker.
 */
using UnityEngine;

public class MakePhotoStarter : IWindowStarter
{
    private ScreenshotMaker src;

    public MakePhotoStarter(ScreenshotMaker src)
    {
        this.src = src;
    }

    public string GetGroup()
    {
        return "Game";
    }

    public string GetName()
    {
        return "MakePhotoWindow";
    }

    public void SetupModels(ViewController viewController)
    {
        (viewController as MakePhotoView).imagePath = src.Path;
        (viewController as MakePhotoView).photo.mainTexture = src.result;
    }
}
