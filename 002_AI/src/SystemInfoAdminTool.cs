/*
 * Builds a one-time report of platform, storage path, device, operating system, memory and
 * processor details and shows it in a text field when the object wakes.
 */
using TMPro;
using UnityEngine;
public class SystemInfoAdminTool : MonoBehaviour
{
    [SerializeField] private Components _components;
    void Awake()
    {
        // The bold tags are TextMeshPro rich text, and the extra spaced newlines leave blank lines
        // between groups of entries.
        string info = string.Format(" <b>Application Platform:</b> {0}", Application.platform);
        info += " \n <b>Application Persistent Data Path:</b> " + Application.persistentDataPath + " \n";
        info += "\n <b>Device Name:</b> " + SystemInfo.deviceName;
        info += "\n <b>Device Unique ID:</b> " + SystemInfo.deviceUniqueIdentifier;
        info += "\n <b>Device Model:</b> " + SystemInfo.deviceModel;
        info += string.Format("\n <b>Device Type:</b> {0} \n", SystemInfo.deviceType);
        info += "\n <b>Operating System:</b> " + SystemInfo.operatingSystem + " \n";
        // SystemInfo.systemMemorySize is reported in megabytes.
        info += string.Format("\n <b>System Memory Size:</b> {0} \n", SystemInfo.systemMemorySize);
        info += "\n <b>Processor Type:</b> " + SystemInfo.processorType;
        info += string.Format("\n <b>Processor Count:</b> {0} \n", SystemInfo.processorCount);
        _components.infoText.text = info;
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public TextMeshProUGUI infoText;
    }
}
