/*
 * Represents one map slot in the track list, bound to a tag set in the inspector. Populate stores
 * the arena's title and id and starts a coroutine that downloads its thumbnail into a sprite.
 * Clicking clears every map selection, then sends the name, id and that sprite to the selector.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class RaceChallengeSelectorMapItem : MonoBehaviour
{
    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data = new Data();

    [System.Serializable]
    private class Components
    {
        [SerializeField]
        internal Image mapThumbnail;

        [SerializeField]
        internal TextMeshProUGUI nameLabel;

        [SerializeField]
        internal TextMeshProUGUI difficultyLabel;

        [SerializeField]
        internal GameObject selectionContainer;

        [SerializeField]
        internal GameObject selectionButton;
    }

    [System.Serializable]
    private class Data
    {
        internal string name;
        internal int id;

        /// <summary>
        /// Serialized tag that PopulateMaps compares with each arena's tags.
        /// </summary>
        [SerializeField]
        internal string expectedTag;

        internal Sprite thumbnailSprite;

        /// <summary>
        /// Optional callback that receives the sprite once it is downloaded; the selector passes
        /// null.
        /// </summary>
        internal Action<Sprite> onGetImage;
    }

    internal string expectedTag => _data.expectedTag;

    internal void Populate(LevelRecord levelRecord, Action<Sprite> onGetImage)
    {
        _components.nameLabel.text = levelRecord.title;
        _data.name = levelRecord.title;
        _data.id = levelRecord.id;
        _data.onGetImage = onGetImage;

        // The coroutine runs on this component, so it stops if the object is disabled or
        // destroyed.
        StartCoroutine(DownloadImage(levelRecord.image));
    }

    private System.Collections.IEnumerator DownloadImage(string url)
    {
        // A missing, relative or unparsable URL logs an error and leaves the thumbnail unset.
        if(!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
        {
            Debug.LogError("MailboxLetterView::DownloadHeader -- invalid URL: "+ url);
            yield break;
        }

        // nonReadable true keeps the texture's pixels off the CPU side after upload.
        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(uri, true);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.LogError(www.error);
        }
        else
        {
            Texture2D headerTexture = ((UnityEngine.Networking.DownloadHandlerTexture)www.downloadHandler).texture;
            if (headerTexture != null)
            {
                // The rect covers the whole texture, and the zero pivot sits at the bottom-left
                // corner.
                _data.thumbnailSprite = Sprite.Create(headerTexture, new Rect(0, 0, headerTexture.width, headerTexture.height), Vector2.zero);
                _components.mapThumbnail.sprite = _data.thumbnailSprite;
                if(_data.onGetImage != null)
                {
                    _data.onGetImage(_data.thumbnailSprite);
                }
            }
        }
    }

    internal void Deselect()
    {
        SetSelected(false);
    }
    private void SetSelected(bool state)
    {
        _components.selectionButton.SetActive(!state);
        _components.selectionContainer.SetActive(state);
    }

    public void UE_Select()
    {
        RaceChallengeSelector.instance.DeselectAllMaps();
        // If clicked before the download finishes, the selector receives a null thumbnail.
        RaceChallengeSelector.instance.SelectMap(_data.name, _data.id, _data.thumbnailSprite, clicked:true);
    }
}
