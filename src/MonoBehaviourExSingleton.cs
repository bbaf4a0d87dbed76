/// <summary>
/// A component of which the scene has one; the subclass sets instance when it wakes.
/// </summary>
public class MonoBehaviourExSingleton<T> : MonoBehaviourEx where T : MonoBehaviourEx
{
    public static T instance;

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (instance == this)
            instance = null;
    }
}
