/// <summary>
/// Tells the window system to open the bonus-unlocked popup in its group, then fills that view's
/// model with the database bonus matching the given type.
/// </summary>
public class BonusUnlockedPopupStarter : IWindowStarter {
	private BonusType type;

	public BonusUnlockedPopupStarter (BonusType type) {
		this.type = type;
		}

    public string GetGroup () {
		return "NewElementsPopups";
		}

	public string GetName () {
		return "BonusUnlockedPopup";
		}

	public void SetupModels (ViewController viewController) {
		(viewController as BonusUnlockedPopupView).model = GameController.Instance.BonusesDatabase.GetBonusByType(type);
		}
	}
