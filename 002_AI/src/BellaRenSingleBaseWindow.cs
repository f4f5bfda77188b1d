
/// <summary>
/// Keeps one instance per window type T: a later duplicate destroys its own GameObject in Awake,
/// and a root-level survivor persists across scene loads, clearing instance when destroyed.
/// </summary>
public abstract class BellaRenSingleBaseWindow<T> : UGenBaseWindow where T : BellaRenSingleBaseWindow<T>
{
    public static T instance = null;

    protected override void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = (T)this;

            if (gameObject.transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }

    protected override void OnDestroy()
    {
        if (this == instance)
        {
            instance = null;
        }
    }
}
