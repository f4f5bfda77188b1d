using UnityEngine;

public class ToggleAnimState : MonoBehaviour
{
    public string triggerName;
    private Animator anim;

    // Awake is called when the script instance is being loaded
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    /// <summary>
    /// Sets an Animator bool parameter named triggerName, not an Animator trigger.
    /// </summary>
    public void TriggerAnim(bool state)
    {
        anim.SetBool(triggerName, state);
    }
}
