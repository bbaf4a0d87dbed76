/// <summary>
/// Static helpers that open a message box window. Each overload packs its arguments (the message
/// text and up to two button callbacks with their labels) into a MessageBoxInformation. It then
/// forwards to the overload that creates the window through WindowsManager with a
/// MessageBoxWindowStarter, shows it and returns the view, so the caller can keep working with it.
/// </summary>
public static class MessageBox
{
    public static MessageBoxViewController ShowMessageBox(string message)
    {
        MessageBoxViewController.MessageBoxInformation msgInfo = new MessageBoxViewController.MessageBoxInformation(message);
        return MessageBox.ShowMessageBox(msgInfo);
    }

    public static MessageBoxViewController ShowMessageBox(MessageBoxViewController.MessageBoxInformation msgInfo)
    {
        // Every box opened through these helpers passes true as the starter's second argument.
        MessageBoxViewController result = InstancesManager.WindowsManager.CreateWindow<MessageBoxViewController>(new MessageBoxWindowStarter(msgInfo, true)).View;
        result.Show();
        return result;
    }

    public static MessageBoxViewController ShowMessageBox(string message, System.Action<MessageBoxViewController> OnFirstButton, string FirstButtonInformation)
    {
        MessageBoxViewController.MessageBoxInformation msgInfo = new MessageBoxViewController.MessageBoxInformation(message, OnFirstButton, FirstButtonInformation);
        return MessageBox.ShowMessageBox(msgInfo);
    }

    public static MessageBoxViewController ShowMessageBox(string message, System.Action<MessageBoxViewController> OnFirstButton, string FirstButtonInformation, System.Action<MessageBoxViewController> OnSecondButton, string SecondButtonInformation)
    {
        MessageBoxViewController.MessageBoxInformation msgInfo = new MessageBoxViewController.MessageBoxInformation(message, OnFirstButton, FirstButtonInformation, OnSecondButton, SecondButtonInformation);
        return MessageBox.ShowMessageBox(msgInfo);
    }
}
