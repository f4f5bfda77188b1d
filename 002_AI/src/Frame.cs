/*
 * Holds a frame's display name and sprite, and copies that sprite onto its Image on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
class Frame : MonoBehaviour
{
    [SerializeField] internal string displayName;
    [SerializeField] internal Sprite graphic;
    [SerializeField] Image _image;

    void Awake() {
        _image.sprite = graphic;
    }

    void Update() {
        
    }
}
