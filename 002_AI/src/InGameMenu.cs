/*
 * Shows the build version label and, on each enable, gives its Canvas its own sorting layer and
 * shows the loadout button only to admins.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InGameMenu : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI version;

    private readonly bool isQAServer = true;

    [SerializeField] GameObject loadoutButton;

    private void Start()
    {
        version.text = "Version " + CurrentVersion.version;
    }

    private void OnEnable()
    {
        GetComponent<Canvas>().overrideSorting = true;
        GetComponent<Canvas>().sortingLayerName = "2.1 Background";
        loadoutButton.SetActive(LoginManager.isAdmin);
    }
}
