/// <summary>
/// Makes its button pressable only while a video ad can be shown.
/// </summary>
public class VideoAdButton : MonoBehaviourEx
{
    void Update()
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null)
            button.isEnabled = InstancesManager.AdsManager.IsVideoAdsAvailable;
    }
}
