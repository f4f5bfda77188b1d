using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Item shown in the free-for-all player grid.
/// </summary>
public class FFAPlayerGridItem : MonoBehaviour
{
  private void Start() {
  }

  // Update is called once per frame
  private void Update() {
  }
}
