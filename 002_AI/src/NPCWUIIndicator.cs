/*
 * World-space indicator placed on an NPC that shows the icon, text and background that a dialogue
 * sequence's indicator data asks for. It hides its container whenever UIManager refreshes while a
 * menu is on.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

sealed class NPCWUIIndicator : MonoBehaviour {

	[Serializable]
	private class Components {
        [SerializeField]
        internal GameObject container;
        [SerializeField]
        internal TextMeshProUGUI textLabel;
        [SerializeField]
        internal Image iconImage;
		[SerializeField]
		internal GameObject topPromptContainer;
		[SerializeField]
		internal GameObject alertBackground;
		[SerializeField]
		internal GameObject genericBackground;
		[SerializeField]
		internal GameObject genericContainer;
		[SerializeField]
		internal GameObject questContainer;
	}

	[SerializeField]
	private Components _components;
    
    private void Awake() {
        UIManager.onRefresh += Refresh;
    }

    private void OnDestroy() {
        // Unsubscribes on destroy so the static event does not keep calling a destroyed object.
        UIManager.onRefresh -= Refresh;
    }

    private void Refresh() {
        _components.container.SetActive(!SingleMonoBehaviour<GameStateManager>.instance.menuOn);
    }

    internal void Pair(NPCVoxel nPCVoxel){
        transform.position = nPCVoxel.transform.position;
    }

    /// <summary>
    /// Every part is reset first, so repeated calls do not keep state from earlier sequences. A
    /// null sequence leaves everything hidden.
    /// </summary>
    internal void Populate(DialogueSequence simpleSequence){
        _components.textLabel.gameObject.SetActive(false);
        _components.iconImage.gameObject.SetActive(false);
		_components.topPromptContainer.SetActive(false);
		_components.genericBackground.SetActive(simpleSequence != null);
		_components.alertBackground.SetActive(false);
		_components.genericContainer.SetActive(simpleSequence != null);
		_components.questContainer.SetActive(false);

        if (simpleSequence == null) {
            return;
        }

        if (!simpleSequence.indicator.icon.IsNullOrEmpty()){
            _components.iconImage.gameObject.SetActive(true);
            _components.iconImage.sprite = SingleMonoBehaviour<NPCManager>.instance.nPCDialogeStyleData.GetIconById(simpleSequence.indicator.icon);
        }

        // The generic background is dropped when there is no type, or for a generic type with
        // neither text nor icon.
        if (simpleSequence.indicator.type.IsNullOrEmpty() || (simpleSequence.indicator.type == "generic" && simpleSequence.indicator.text.IsNullOrEmpty() && simpleSequence.indicator.icon.IsNullOrEmpty())){
			_components.genericBackground.SetActive(false);
        }

        if (!simpleSequence.indicator.text.IsNullOrEmpty()) {
            _components.textLabel.gameObject.SetActive(true);
            _components.textLabel.text = simpleSequence.indicator.text;
        }

		// directed_quest replaces the generic container with the quest container. prompt adds the
		// top prompt. alert swaps the generic background for the alert one.
		if(simpleSequence.indicator.type == "directed_quest"){
			_components.questContainer.SetActive(true);
			_components.genericContainer.SetActive(false);
		}
		else if(simpleSequence.indicator.type == "prompt"){
			_components.topPromptContainer.SetActive(true);
		}
		else if(simpleSequence.indicator.type == "alert") {
			_components.alertBackground.SetActive(true);
			_components.genericBackground.SetActive(false);
		}
    }
}
