/*
 * Shows a text prompt. Each static Show overload asks WindowsManager to build the window and
 * passes it a starter. The starter supplies the window's group and name, and in SetupModels it
 * copies the message and starting input into the controller's labels. The caller's OK and Cancel
 * handlers are attached before Show. The controller closes itself before raising either event, and
 * OK passes the label's text.
 */
using UnityEngine;


public static class InputBox
{
	public static InputBoxViewController Show(string messageText, string inputText)
	{
		// The new starter carries the message and input text into the window the manager creates.
		ViewControllerReference <InputBoxViewController> reference
			= InstancesManager.WindowsManager.CreateWindow<InputBoxViewController>(new InputBoxWindowStarter(messageText, inputText),null );
		reference.View.Show();
		return reference.View;
	}
	
	public static InputBoxViewController Show(string messageText, string inputText, System.Action<string> OnOkButtonPressed)
	{
		ViewControllerReference <InputBoxViewController> reference
			= InstancesManager.WindowsManager.CreateWindow<InputBoxViewController>(new InputBoxWindowStarter(messageText, inputText),null );
		reference.View.OnOkButtonPressed += OnOkButtonPressed;
		reference.View.Show();
		return reference.View;
	}
	
	public static InputBoxViewController Show(string messageText, string inputText, System.Action<string> OnOkButtonPressed, System.Action OnCancelButtonPressed)
	{
		ViewControllerReference <InputBoxViewController> reference
			= InstancesManager.WindowsManager.CreateWindow<InputBoxViewController>(new InputBoxWindowStarter(messageText, inputText),null );
		reference.View.OnOkButtonPressed += OnOkButtonPressed;
		reference.View.OnCancelButtonPressed += OnCancelButtonPressed;
		reference.View.Show();
		return reference.View;
	}
}

public class InputBoxViewController : ViewController
{
	
	public event System.Action<string> OnOkButtonPressed;
	
	public event System.Action OnCancelButtonPressed;
	
	public UILabel messageLabel;
	
	public UILabel inputLabel;
	
	public UIButton OkButton;
	
	public UIButton CancelButton;
	
	public string MessageText
	{
		get
		{
			return messageLabel.text;
		}
		set
		{
			messageLabel.text = value;
		}
	}
	
	public string InputText
	{
		get
		{
			return inputLabel.text;
		}
		set
		{
			inputLabel.text = value;
		}
	}
	
	public override void Init()
	{
		base.Init();
		// With back-button processing off, OK and Cancel are the ways out that this class handles.
		ProcessBackButton = false;
	}
	
	public void OkButtonPress()
	{
		Close();
		if (OnOkButtonPressed != null)
		{
			// The handler gets the text read from inputLabel at the moment OK is pressed.
			OnOkButtonPressed(InputText);
		}
	}
	
	public void CancelButtonPress()
	{
		Close();
		if (OnCancelButtonPressed != null)
		{
			OnCancelButtonPressed();
		}
	}
}

public class InputBoxWindowStarter : IWindowStarter
{
	
	private string messageText;
	
	private string inputText;
	
	public InputBoxWindowStarter(string messageText, string inputText)
	{
		this.messageText = messageText;
		this.inputText = inputText;
	}
	
	/// <summary>
	/// Group and name identify which window the manager creates.
	/// </summary>
	public string GetGroup()
	{
		return "Common";
	}
	
	public string GetName()
	{
		return "InputBox";
	}
	
	public void SetupModels(ViewController viewController)
	{
		var vc = viewController as InputBoxViewController;
		vc.MessageText = messageText;
		vc.InputText = inputText;
	}
}
