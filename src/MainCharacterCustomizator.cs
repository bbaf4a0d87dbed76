/*
 * Sets "head_crown" as the default skin in Awake; in Start applies "head_XMas" when newYear is
 * set, otherwise the default, then reinitialises the UISpineWidget.
 */
using UnityEngine.SceneManagement;

public class MainCharacterCustomizator : CharacterCustomizator
{
    protected override void Awake()
    {
        base.Awake();

        defaultSkin = new Spine.Skin("head_crown");
    }

    void Start()
    {
        AddSkin(newYear ? "head_XMas" : defaultSkin.name);
        GetComponent<UISpineWidget>().ReInit();
    }
}
