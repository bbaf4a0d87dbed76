/*
 * The starter takes the window name at construction, so one starter opens any window of group
 * "NewElementsPopups"; the view's OK handler records on the player that the popup was shown, then
 * closes.
 */
using Standard;

public class NewElementsPopupStarter : IWindowStarter
{
    private string wndName = string.Empty;

    public NewElementsPopupStarter(string windowName)
    {
        wndName = windowName;
    }

    public string GetGroup()
    {
        return "NewElementsPopups";
    }

    public string GetName()
    {
        return wndName;
    }

    public void SetupModels(ViewController viewController)
    {
    }
}

public class NewElementsPopupView : ViewController
{
    public void OnOKClicked()
    {
        PlayerController.Instance.NewElementsPopupWasShown = true;

        Close();
    }

}
