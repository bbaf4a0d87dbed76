/// <summary>
/// An empty MonoBehaviourEx subclass that declares no members of its own.
/// </summary>
public class GameCheats : MonoBehaviourEx {
}
