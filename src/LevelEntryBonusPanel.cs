/*
 * Initializes every bonus button under the bonuses object for one level and copies their check
 * events into LevelBonusesData.
 */
using UnityEngine;

public class LevelEntryBonusPanel : MonoBehaviourEx {
    public GameObject bonuses;
    public UILabel tooltip;

    LevelEntryBonusExecutor[] executors;

    public void InitVision() {
        if (tooltip != null) {
            tooltip.alpha = 0;
            tooltip.gameObject.SetActive(false);
        }
    }

    public bool Init(int levelNumber) {
        // Cleared first because executors add bonuses the player already owns during their own
        // Init.
        LevelBonusesData.Instance.Clear();
        var hasBonus = false;
        executors = bonuses.GetComponentsInChildren<LevelEntryBonusExecutor>();

        for (int i = 0, imax = executors.Length; i < imax; i++) {
            // Only unlocked buttons get the check handler. The result is true when at least one
            // button is unlocked.
            if (executors[i].Init(levelNumber)) {
                executors[i].OnCheck += LevelEntryBonusPanel_OnCheck;
                hasBonus = true;
            }
        }

        return hasBonus;
    }

    void LevelEntryBonusPanel_OnCheck(BonusType bonusType, bool isChecked) {
        if (isChecked) {
            LevelBonusesData.Instance.Add(bonusType);
        } else {
            LevelBonusesData.Instance.Remove(bonusType);
        }
    }
}
