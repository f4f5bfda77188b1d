/*
 * Each LateUpdate, shows _front when this object faces the same way as the UI camera and _back
 * when it faces away. At exactly perpendicular, both are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class DoubleSidedObject : MonoBehaviour {
  [SerializeField] private GameObject _front, _back;
  private Image _image;

  private void Awake() {
    _image = gameObject.GetComponent<Image>();
  }

  private void LateUpdate() {
    UpdateRotationMonitoring();
  }

  private void UpdateRotationMonitoring() {
    var dot = Vector3.Dot(transform.forward, CameraManager.uiCamera.transform.forward);
    _front?.SetActive(dot > 0);
    _back?.SetActive(dot < 0);
  }
}
