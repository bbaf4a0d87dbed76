using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Banner window that lists a CollectionPad for each achievement star just completed; every pad
/// hides itself after a while and the window closes with the last one. It outlives level changes.
/// </summary>
public class AchievementBannerController : ViewController
{
    public GameObject padTemplate;
    public UITable padsTable;

    protected static AchievementBannerController current;
    protected List<CollectionPad> pads = new List<CollectionPad>();

    /// <summary>
    /// Adds a pad for the achievement, opening the banner window first if it is not open.
    /// </summary>
    public static void ShowAchieve(AchieveBaseData achieveData)
    {
        if (current == null)
        {
            current = InstancesManager.WindowsManager.CreateWindow<AchievementBannerController>(new Starter()).View;
            if (current == null)
            {
                return;
            }
            current.Show();
        }
        current.AddPad(achieveData);
    }

    public override void Init()
    {
        base.Init();
        DestroyOnLevelEnd = false;
        ProcessBackButton = false;
        InputBlockNeeded = false;
        padTemplate.SetActive(false);
    }

    protected void AddPad(AchieveBaseData achieveData)
    {
        GameObject go = (GameObject)Instantiate(padTemplate);
        go.transform.parent = padsTable.transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);
        CollectionPad pad = go.GetComponent<CollectionPad>();
        pads.Add(pad);
        pad.OnPadHidden += OnPadHidden;
        pad.Init(achieveData);
        padsTable.Reposition();
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "achievement");
    }

    private void OnPadHidden(GameObject go)
    {
        pads.Remove(go.GetComponent<CollectionPad>());
        Destroy(go);
        padsTable.Reposition();
        if (pads.Count == 0)
        {
            Close();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (current == this)
        {
            current = null;
        }
    }

    /// <summary>
    /// Opens the banner, "Common/AchievementBanner".
    /// </summary>
    public class Starter : IWindowStarter
    {
        public string GetGroup()
        {
            return "Common";
        }

        public string GetName()
        {
            return "AchievementBanner";
        }

        public void SetupModels(ViewController viewController)
        {
        }
    }
}
