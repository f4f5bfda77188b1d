using UnityEngine;
using UnityEngine.UI;

/// <summary>A fill meter (e.g. blocks used of the build limit) shown by an Image's fill amount.</summary>
public class MeterFill : MonoBehaviour
{
    [SerializeField] private Image fillImage;

    public void SetMeter(float fraction)
    {
        if (fillImage == null) fillImage = GetComponent<Image>();
        if (fillImage != null) fillImage.fillAmount = Mathf.Clamp01(fraction);
    }
}
