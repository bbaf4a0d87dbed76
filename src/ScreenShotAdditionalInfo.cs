/*
 * Screenshot maker for a share image that shows the level name, the player's avatar and score, and
 * one character picked by level type. It first has a second maker, alphaScreen, render without
 * saving, and only when that one reports done does it take its own shot. AfterSnap then copies the
 * alpha channel from that second capture into its own pixels. destroyOnSave is switched off so
 * this object survives saving.
 */
using System;
using UnityEngine;

public class ScreenShotAdditionalInfo : ScreenshotMaker
{
    public ScreenshotMaker alphaScreen;

    public GameObject content;
    public ScreenshotPlayerInfo ourPlayerInfo;
    public TextMeshExt levelName;

    public GameObject mainCharacter;
    public GameObject rabbit;
    public GameObject caterpillar;
    public GameObject badass;

    public tk2dSprite screenshot;
    public tk2dSpriteFromTexture screenshotTexture;

    [NonSerialized]
    public TopListItem defeatedFriend;

    protected override void Init()
    {
        base.Init();
        // The height is scaled by the same retina factor as the capture size.
        screenshotTexture.spriteCollectionSize.height = InstancesManager.Settings.gameReferenceResolution.height * curRetinaScale;
        content.SetActive(true);
        levelName.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_Window_Caption_Level"), PlayerController.Instance.PlayerInfo.CurrentLevelNumber);

        var score = MPGame.inst.score;

        ourPlayerInfo.Init(InstancesManager.SocialManager.Me, score);

        SetupCharacters();
    }

    private void SetupCharacters()
    {
        var level = MPGame.inst.Level;
        if (level.swapDisabled)
        {
            mainCharacter.SetActive(false);
            rabbit.SetActive(false);
            caterpillar.SetActive(false);
            badass.SetActive(true);
        }
        else if (level.HasFrozenElements)
        {
            mainCharacter.SetActive(false);
            rabbit.SetActive(false);
            caterpillar.SetActive(true);
            badass.SetActive(false);
        }
        else
        {
            // On ordinary levels either the main character or the rabbit appears, chosen at
            // random.
            var main = Randomizer.GetRandBool();
            mainCharacter.SetActive(main);
            rabbit.SetActive(!main);
            caterpillar.SetActive(false);
            badass.SetActive(false);
        }
    }

    public override void MakeScreenshot()
    {
        destroyOnSave = false;
        // Without alphaScreen no screenshot is taken at all, since base.MakeScreenshot is only
        // reached from its callback.
        if (alphaScreen != null)
        {
            alphaScreen.saveToFile = false;
            alphaScreen.OnScreenshotWasTaken += AlphaScreen_OnScreenshotWasTaken;
            alphaScreen.MakeScreenshot();
        }
    }

    private void AlphaScreen_OnScreenshotWasTaken()
    {
        base.MakeScreenshot();
    }

    protected override void AfterSnap()
    {
        base.AfterSnap();
        Texture2D newResult = new Texture2D(result.width, result.height, TextureFormat.ARGB32, false);

        var alphaPixels = alphaScreen.result.GetPixels32();
        var resultPixels = result.GetPixels32();

        // Copies alpha pixel by pixel; if the alpha capture is smaller, the remaining pixels keep
        // their own alpha.
        for(int idx = 0; idx < resultPixels.Length; idx++)
        {
            if (idx >= alphaPixels.Length)
            {
                break;
            }
            resultPixels[idx].a = alphaPixels[idx].a;
        }
        // The alpha maker is destroyed after this single use.
        alphaScreen.CleanUp(true);
        alphaScreen = null;

        newResult.SetPixels32(resultPixels);
        newResult.Apply();

        // The old result texture is destroyed before it is replaced, so it does not stay in
        // memory.
        GameObject.Destroy(result);
        result = newResult;
    }
}
