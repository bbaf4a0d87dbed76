/*
 * Reports a finished purchase. Init shows the purchased count or hides the product panel, and
 * keeps only the message labels of the current type. OK closes the whole window chain.
 */
using UnityEngine;

/// Purchase succeeded window
public class PurchaseSucceededView : ViewController {

    [System.Serializable]
    public class MessageLabel{
        public MessageType MessType;
        public UILabel Message;
    }

    /// Window message type. Used to calculate bank purchase amount and display link to offers view
    public enum MessageType{
        None,
        Bank,
        Offers
    }

    public GameObject productPanel;
    public UITable productTable;
    public UILabel crystalsCount;

    public MessageLabel[] messages;

    [System.NonSerialized]
    public int PurchasedCount = 0;

    [System.NonSerialized]
    public MessageType WindowType;

    public override void Init() {
        base.Init();

        if (PurchasedCount > 0) {
            crystalsCount.text = PurchasedCount.ToString();
            productTable.Reposition();
        } else {
            productPanel.SetActive(false);
        }

        for (int i = 0; i < messages.Length; i++){
            // Labels of other types are hidden and matching ones are left as they are. With
            // WindowType left at None, only labels typed None can stay visible.
            if (messages[i].MessType != WindowType)
                messages[i].Message.gameObject.SetActive(false);
        }
    }

    #region Buy button click

    /// ui callback
    ///
    public void OnOKClicked() {
        CloseAllChain();
    }

    #endregion
}
