/*
 * Edits one level target: the needed count is typed into an input field and the existing count is
 * shown in a label, and each reads 0 when its widget is missing.
 */
using UnityEngine;

public class TargetInput : MonoBehaviourEx {
    public LevelModel.TargetModelType targetType;
    public UISprite icon;
    public UILabel existingCount;
    public UIInput neededCount;
    public int flowerID = 0;

    /// <summary>
    /// Reads 0 (no target) for empty or non-numeric input, and without a field.
    /// </summary>
    public virtual int Needed {
        get {
            if (neededCount != null) {
                int needed;
                return int.TryParse(neededCount.value, out needed) ? needed : 0;
            }
            return 0;
        }
        set {
            if (neededCount != null) {
                neededCount.value = value.ToString();
            }
        }
    }

    public virtual int Existing {
        get {
            if (existingCount != null) {
                // Unlike Needed, this throws when the label text is not an integer.
                return int.Parse(existingCount.text);
            }
            return 0;
        }
        set {
            if (existingCount != null) {
                existingCount.text = value.ToString();
            }
        }
    }

    public bool IsTarget {
        get {
            // Any nonzero count marks a target, including a negative one.
            return Needed != 0;
        }
    }

    public virtual void Init() {
        // Resets both counts, so IsTarget becomes false.
        Needed = 0;
        Existing = 0;
    }
}
