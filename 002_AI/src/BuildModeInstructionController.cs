/*
 * Shows a pulsing instruction panel that hides itself when either Control key is pressed. Enabling
 * starts a LeanTween sequence: a 0.2 second pause, a 0.4 second scale to 1.1, then 0.4 seconds
 * back to 1.
 */
using UnityEngine;

public class BuildModeInstructionController : SingleMonoBehaviour<BuildModeInstructionController>
{
    private void OnEnable()
    {
        Animate();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            Hide();
        }
    }

    public void Show() => gameObject.SetActive(true);
    public void Hide() => gameObject.SetActive(false);

    private void Animate()
    {
        if (gameObject.activeSelf)
        {
            LTSeq seg = LeanTween.sequence();
            seg.append(.2f);
            seg.append(LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1.0f), .4f).setEaseInOutQuad());
            seg.append(LeanTween.scale(gameObject, new Vector3(1.0f, 1.0f, 1.0f), .4f).setEaseInOutQuad());
            // The callback starts the next pulse. The activeSelf check in Animate ends the loop
            // once the panel is hidden.
            seg.append(() => Animate());
        }
    }
}
