/*
 * Exposes a checkbox as a target count: checked reads -1, unchecked 0, and Existing always reads
 * 0.
 */
using UnityEngine;

public class ClearBoardTargetInput : TargetInput
{
    public UIToggle checkBox;

    public override int Needed
    {
        get { return checkBox.value ? -1 : 0; }
        set { checkBox.value = value != 0; }
    }

    public override int Existing
    {
        get { return 0; }
        set {  }
    }
}
