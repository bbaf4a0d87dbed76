/// <summary>
/// Shows the localized text of ID in its object's label.
/// </summary>
public class GUILocalization : MonoBehaviourEx
{
    public string id = string.Empty;

    public string ID
    {
        get { return id; }
        set
        {
            id = value;
            Apply();
        }
    }

    void Start()
    {
        Apply();
    }

    private void Apply()
    {
        UILabel label = gameObject.UILabel();
        if (label != null && !string.IsNullOrEmpty(id))
            label.text = LocalizationManager.GetLocalizedString(id, true);
    }
}
