using UnityEngine;

/// <summary>The admin index's panel of actions on all checked levels (approve, reject, tags); the buttons call AdminIndexController.</summary>
public class LevelAdminActions : MonoBehaviour
{
    public void Open()
    {
        SingleWindow<AdminIndexController>.instance?.CollectSelectedLevels();
        gameObject.SetActive(true);
    }

    public void Close() => gameObject.SetActive(false);
}
