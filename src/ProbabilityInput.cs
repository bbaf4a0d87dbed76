/*
 * Exposes a UIInput's text as a float probability, reading 0 when the object has no UIInput.
 */
using UnityEngine;

public class ProbabilityInput : MonoBehaviourEx {
    public int ID;

    public float Prob {
        get {
            if (GetComponent<UIInput>() != null) {
                // float.Parse uses the current culture and throws on empty or non-numeric text.
                return float.Parse(GetComponent<UIInput>().value);
            }
            return 0;
        }
        set {
            if (GetComponent<UIInput>() != null) {
                GetComponent<UIInput>().value = value.ToString();
            }
        }
    }
}
