/*
 * MonoBehaviour with generic by-reference value helpers; ResetValue assigns the passed default, or
 * the type's default.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class AvatarScreenshotElement : MonoBehaviour
{
    #region CopyPasteValue

    void CopyValue<T>(ref T value) { }
    void PasteValue<T>(ref T value) { }
    void ResetValue<T>(ref T value, T defaultValue = default) { value = defaultValue; }

    #endregion
}
