/*
 * Shows a message with zero, one or two buttons, all driven by a MessageBoxInformation that the
 * starter hands to the view. Init writes the text, counts the buttons in use and lets TuneButtons
 * show the matching buttons and hook their click handlers. A click runs the stored callback with
 * the controller itself as argument.
 */
using System;
using UnityEngine;
using Standard;
public class MessageBoxViewController : ViewController
{
	[NonSerialized]
	public MessageBoxInformation MessageInfo;
		
	public UILabel messageLabel;

	public UIButton ButtonLeft;
	public UIButton ButtonRight;
	public UIButton ButtonCenter;
		
	public override void Init()
	{
		base.Init();
		ProcessBackButton = false;

        messageLabel.text = MessageInfo.MessageText;
		TuneButtons(HowMuchButtonIsUsed());
	}
	
	/// <summary>
	/// A button counts as used when it has text or an action. The second is checked only when the
	/// first is used, so a box with only second-button data shows no buttons; first text "OK" alone
	/// gives 1.
	/// </summary>
	private int HowMuchButtonIsUsed()
	{
		if(string.IsNullOrEmpty(MessageInfo.FirstButtonText) && MessageInfo.OnFirstButtonAction == null)
		{
			return 0;
		}
			
		if(string.IsNullOrEmpty(MessageInfo.SecondButtonText) && MessageInfo.OnSecondButtonAction == null)
		{
			return 1;
		}
		
		return 2;
	}

	/// <summary>
	/// 0 hides all buttons, 1 shows only the center button bound to the first slot, and 2 shows
	/// left for the first slot and right for the second.
	/// </summary>
	protected virtual void TuneButtons(int HowMuchButtons)
	{
		switch (HowMuchButtons)
		{
			case 0:
				ButtonLeft.gameObject.SetActive(false);
				ButtonRight.gameObject.SetActive(false);
				ButtonCenter.gameObject.SetActive(false);
				
				break;
			case 1:
				ButtonLeft.gameObject.SetActive(false);
				ButtonRight.gameObject.SetActive(false);
				ButtonCenter.gameObject.SetActive(true);
				
				ButtonCenter.GetComponent<UIEventListener>().onClick += OnButtonCenterClicked;
				
				// Empty text keeps the prefab's label; UpdateAnchors re-fits the sprite to the new
				// label.
				if(!string.IsNullOrEmpty(MessageInfo.FirstButtonText))
				{
					ButtonCenter.GetComponentInChildren<UILabel>().text = MessageInfo.FirstButtonText;
					ButtonCenter.GetComponent<UISprite>().UpdateAnchors();
				}
				break;
			case 2:
				ButtonLeft.gameObject.SetActive(true);
				ButtonRight.gameObject.SetActive(true);
				ButtonCenter.gameObject.SetActive(false);
				
				ButtonLeft.GetComponent<UIEventListener>().onClick += OnButtonLeftClicked;
				ButtonRight.GetComponent<UIEventListener>().onClick += OnButtonRightClicked;
				
				// Both labels are rewritten only when SecondButtonText is non-empty.
				if(!string.IsNullOrEmpty(MessageInfo.SecondButtonText))
				{
					ButtonLeft.GetComponentInChildren<UILabel>().text = MessageInfo.FirstButtonText;
					ButtonLeft.GetComponent<UISprite>().UpdateAnchors();
					
					ButtonRight.GetComponentInChildren<UILabel>().text = MessageInfo.SecondButtonText;
					ButtonRight.GetComponent<UISprite>().UpdateAnchors();
				}
				break;
		}
	}

	/// <summary>
	/// Acts only when an action exists: it runs, then the center and left handlers are detached so
	/// later clicks do nothing; with no action the click is ignored and the handler stays.
	/// </summary>
	protected virtual void OnButtonCenterClicked(GameObject go)
	{
		if(MessageInfo.OnFirstButtonAction != null)
		{
			MessageInfo.OnFirstButtonAction(this);
			ButtonCenter.GetComponent<UIEventListener>().onClick -= OnButtonCenterClicked;
			ButtonLeft.GetComponent<UIEventListener>().onClick -= OnButtonLeftClicked;
		}
	}
	
	/// <summary>
	/// The left button runs the first action through the center handler.
	/// </summary>
	protected virtual void OnButtonLeftClicked(GameObject go)
	{
		OnButtonCenterClicked(go);
	}
	
	/// <summary>
	/// Runs the second action and then detaches only the right handler.
	/// </summary>
	protected virtual void OnButtonRightClicked(GameObject go)
	{
		if(MessageInfo.OnSecondButtonAction != null)
		{
			MessageInfo.OnSecondButtonAction(this);
			ButtonRight.GetComponent<UIEventListener>().onClick -= OnButtonRightClicked;
		}
	}

	/// <summary>
	/// Plain data for one box; the constructors start from empty texts and null actions, and null
	/// or empty arguments keep those defaults, so a null button text ends up as string.Empty.
	/// </summary>
	public class MessageBoxInformation
	{
		public string MessageText;
			
		public string FirstButtonText;
		public Action<MessageBoxViewController> OnFirstButtonAction;
			
		public string SecondButtonText;
		public Action<MessageBoxViewController> OnSecondButtonAction;

		public MessageBoxInformation(string MessageText = "")
		{
			this.MessageText = MessageText;
			this.FirstButtonText = string.Empty;
			this.OnFirstButtonAction = null;
			this.SecondButtonText = string.Empty;
			this.OnSecondButtonAction = null;
		}

		public MessageBoxInformation(	string			MessageText,
										Action<MessageBoxViewController>
										OnFirstButtonAction,
										string			FirstButtonText)
                                            : this(MessageText) {
			if(string.IsNullOrEmpty(FirstButtonText) == false)
			{
				this.FirstButtonText = FirstButtonText;
			}
			
			if(OnFirstButtonAction != null)
			{
				this.OnFirstButtonAction = OnFirstButtonAction;
			}
		}

		public MessageBoxInformation(	string		MessageText,
										Action<MessageBoxViewController>
										OnFirstButtonAction,
										string			FirstButtonText,
										Action<MessageBoxViewController>
										OnSecondButtonAction,
										string			SecondButtonText)
                                            : this(MessageText, OnFirstButtonAction, FirstButtonText) {
				
			if(string.IsNullOrEmpty(SecondButtonText) == false)
			{
				this.SecondButtonText = SecondButtonText;
			}
			
			if(OnSecondButtonAction != null)
			{
				this.OnSecondButtonAction = OnSecondButtonAction;
			}
		}

	}
}

public class MessageBoxWindowStarter : IWindowStarter
{
	private MessageBoxViewController.MessageBoxInformation msgInfo = new MessageBoxViewController.MessageBoxInformation(string.Empty);
	
	public MessageBoxWindowStarter(MessageBoxViewController.MessageBoxInformation	msgInfo, bool MakeClose = true)
	{
		this.msgInfo = msgInfo;
	}
	
	public string GetGroup()
	{
		return "Common";
	}
	
	public string GetName()
	{
		return "MessageBox";
	}
	
	public void SetupModels(ViewController viewController)
	{
        (viewController as MessageBoxViewController).MessageInfo = msgInfo;
	}
}
