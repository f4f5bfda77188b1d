using UnityEngine;
using UnityEngine.UI;

/// <summary>A fill meter (e.g. blocks used of the build limit) shown by an Image's fill amount.</summary>
public class MeterFill : MonoBehaviour
{
    [SerializeField] private Image fillImage;

    public float value { get; private set; }

    public void SetMeter(float fraction)
    {
        value = Mathf.Clamp01(fraction);
        if (fillImage == null) fillImage = GetComponent<Image>();
        if (fillImage != null) fillImage.fillAmount = value;
    }
}
