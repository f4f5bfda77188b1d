/*
 * Party queue suggestion prompt with two layouts: one shown to the player who sent a suggestion,
 * and one showing another member's suggestion with a choice to queue. A received suggestion
 * carries a one-letter queue code that picks the label text and, on confirm, which PlayTerminal
 * queue to join. Every close clears the party's queue request.
 */
using UI.Systems.Social;
using UI.Systems.Social.Profile;
using TMPro;
using UnityEngine;

namespace Testing.Pelvidex
{
    internal sealed class GroupSuggestionPrompt : SingleWindow<GroupSuggestionPrompt>
    {
        [System.Serializable]
        private class Components
        {
            [SerializeField]
            internal GameObject suggestionSentToLeaderContainer;

            [SerializeField]
            internal GameObject suggestionFromMemberContainer;

            [SerializeField]
            internal TextMeshProUGUI requestLabel;

            [SerializeField]
            internal TextMeshProUGUI questionLabel;
        }

        [System.Serializable]
        private class Data
        {
            internal string queueAction;
        }

        #region Member Variables
        
        [SerializeField]
        private Components _components;

        [SerializeField]
        private Data _data;

        #endregion

        internal void ShowSent()
        {
            // While the prompt is already shown, later calls are ignored, so the one on screen is
            // not replaced.
            if (isPushed)
            {
                return;
            }
            
            Push();
            
            _components.suggestionSentToLeaderContainer.SetActive(true);
            _components.suggestionFromMemberContainer.SetActive(false);
        }

        internal void ShowRecieved(ProfileData profileData, string requestedQueueMode)
        {
            if (isPushed)
            {
                return;
            }
            
            Push();
            
            _components.suggestionSentToLeaderContainer.SetActive(false);
            _components.suggestionFromMemberContainer.SetActive(true);

            
            string playMode = string.Empty;
            // "b" reads as Team Battle and "r" as PVP Race; any other code still shows the prompt
            // with a placeholder label.
            switch (requestedQueueMode)
            {
                case "b":
                    playMode = "Team Battle";
                    break;
                case "r":
                    playMode = "PVP Race";
                    break;
                default:
                    playMode = "UNKNOWN QUEUE MODE";
                    break;
            }

            _components.requestLabel.text = profileData.name + " would like to play " + playMode;
            _components.questionLabel.text = $"Would you like to queue your group for {playMode}";

            // The raw code is kept for UE_QueueGroup, not the display text.
            _data.queueAction = requestedQueueMode;
        }

        public override void Pop()
        {
            base.Pop();
            
            // Runs on every close path: queue, cancel and okay.
            PartyManager.instance.ClearPartyQueueRequest();
        }
        
        #region UE_Functions

        public void UE_QueueGroup()
        {
            // Pops first, so the queue request is cleared before queueing; a code other than "b"
            // or "r" only closes the prompt.
            Pop();
            switch (_data.queueAction)
            {
                case "b":
                    SingleWindow<PlayTerminal>.instance.QueueBattle();
                    break;
                case "r":
                    SingleWindow<PlayTerminal>.instance.QueueRace();
                    break;
            }
        }
        
        public void UE_Cancel()
        {
            Pop();
        }

        public void UE_Okay()
        {
            Pop();
        }
        #endregion
    }
}
