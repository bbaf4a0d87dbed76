/*
 * Shows popup windows one at a time. ShowMessage opens a window at once when none is open and
 * queues the starter otherwise. Each window's close event opens the next queued starter. When the
 * queue is empty, the open flag is cleared and OnLastMessageClosed is raised. A lazily created
 * singleton holds the queue and the flag.
 */
using System;
using System.Collections.Generic;

public class MessagesController
{
	protected bool isSomeMessageOpen;

    protected static MessagesController instance;

    protected Queue<IWindowStarter> messagesQueue = new Queue<IWindowStarter>();
	
	public event Action<ViewController> OnWindowWillBeShown;
    public event Action OnLastMessageClosed;

	public bool IsSomeMessageOpen
	{
		get
		{
			return this.isSomeMessageOpen;
		}
	}

    public static MessagesController Instance {
        get {
            if (instance == null) {
                instance = new MessagesController();
            }
            return instance;
        }
    }

    protected MessagesController()
	{
	}

    public void ShowMessage(IWindowStarter starter)
	{
        if (isSomeMessageOpen) {
            messagesQueue.Enqueue(starter);
            return;
		} else {
            ShowMessageImpl(starter);
		}
    }

    protected void ShowMessageImpl(IWindowStarter starter)
	{
		// If the window manager gives no view, this starter is skipped and the queue moves on, so
		// the remaining messages are not stalled.
		ViewController view = InstancesManager.WindowsManager.CreateWindow(starter, null).View;
            if (view != null) {
                view.OnWindowClosed += OnWindowClosed;
                view.Show();
                this.isSomeMessageOpen = true;
                if (this.OnWindowWillBeShown != null) {
                    this.OnWindowWillBeShown(view);
                }
            } else {
                this.OpenNextWindow();
			}
    }

    protected void OnWindowClosed(ViewController window)
	{
        // Unsubscribing keeps a closed view from triggering this handler again.
        window.OnWindowClosed -= OnWindowClosed;
        this.OpenNextWindow();
    }

    protected void OpenNextWindow()
	{
        // For example, with two starters queued, the first two closes each dequeue one; the third
        // close finds the queue empty and resets the flag.
        if (this.messagesQueue.Count == 0) {
            this.isSomeMessageOpen = false;
            if (this.OnLastMessageClosed != null) {
                this.OnLastMessageClosed();
            }
        } else {
            IWindowStarter starter = this.messagesQueue.Dequeue();
            this.ShowMessageImpl(starter);
		}
	}
}
