/*
 * A probability input that also shows its default value in a label.
 */
using UnityEngine;

public class StarsInput : ProbabilityInput {
    public UILabel info;

    protected float defaultValue = 1f;
    public float DefaultValue {
        get {
            return defaultValue;
        }
        set {
            defaultValue = value;
            // Example: setting 1 shows "(1)"; the starting value of 1 is not shown until this
            // setter runs.
            info.text = "(" + defaultValue.ToString() + ")";
        }
    }
}
