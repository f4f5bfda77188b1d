/*
 * One map entry in the player search list: it shows a map's title and preview image and, when
 * played, loads that map and closes the admin window. Populate must run first, because it stores
 * the record that UE_Play loads and starts the preview download.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class SearchingAdminUserMap : MonoBehaviour
{

    [SerializeField] private Components _components;
    private Data _data = new Data();


    public void UE_Play()
    {
        SingleMonoBehaviour<GameStateManager>.instance.LoadLevelFromCommons(new LevelRef(_data.levelRecord), true, VoxelType.buildKiosk);
        SingleWindow<AdminTool>.instance.Pop();
    }
    internal void Populate(LevelRecord levelRecord)
    {
        _data.levelRecord = levelRecord;
        _components.nameText.text = levelRecord.title;
        StartCoroutine(DownloadPreview(levelRecord.image));
    }
    private IEnumerator DownloadPreview(string url)
    {

        // A relative or malformed URL is logged and the preview is left unchanged.
        if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri uri))
        {
            Debug.LogError("SearchingAdminUserMap::DownloadPreview -- invalid URL: " + url);
            yield break;
        }

        // The true argument requests a texture that is not kept readable on the CPU.
        var www = UnityWebRequestTexture.GetTexture(uri, true);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError(www.error);
        }
        else
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(www);
            if (texture != null)
            {
                // The sprite spans the whole texture with its pivot at the bottom-left corner.
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
                _components.preview.sprite = sprite;
            }
        }
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public TextMeshProUGUI nameText;
        [SerializeField] public Image preview;
    }
    private class Data
    {
        public LevelRecord levelRecord;
    }
}
