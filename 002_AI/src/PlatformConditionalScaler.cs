using UnityEngine;

/// <summary>
/// Sets the local scale to mobileScale on wake; vrScale and pcScale are not read here.
/// </summary>
public class PlatformConditionalScaler : MonoBehaviour
{
    public Vector3 vrScale = Vector3.one;
    public Vector3 pcScale = Vector3.one;
    public Vector3 mobileScale = Vector3.one;

    private void Awake()
    {
            transform.localScale = mobileScale;
    }
}
