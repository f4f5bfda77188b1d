/*
 * Shows a long integer in a TextMeshPro label on the same object. Assigning TextNumberValue stores
 * the number and immediately rewrites the label through SetTextNumberAndTruncate, which formats it
 * with TruncateNumberToString and wraps it in the serialized prefix and postfix. The label
 * component is fetched through the Text property, and ExecuteInEditMode lets the component run in
 * the editor as well.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;
using Sirenix.OdinInspector;
using u;

namespace EvviNex.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class NumberToText : UIBehaviour
    {
        [SerializeField]
        string textPrefix = "";
        [SerializeField]
        string textPostfix = "";

        #region Properties

        [ReadOnly]
        [MinValue(long.MinValue)]
        [MaxValue(long.MaxValue)]
        [SerializeField]
        long textNumberValue;
        public long TextNumberValue
        {
            get
            {
                return textNumberValue;
            }

            set
            {
                textNumberValue = value;
                SetTextNumberAndTruncate(textNumberValue);
            }
        }

        [SerializeField]
        [MinValue(long.MinValue)]
        [MaxValue(long.MaxValue)]
        long testValue;

        TextMeshProUGUI text;
        public TextMeshProUGUI Text => this.GetComponentIfNull(ref text);

        #endregion

        void SetTextNumberAndTruncate(long newValue)
        {
            // Negative values and values of one trillion (1000000000000) or more are shown bare.
            // For example, both -5 and 2000000000000 ignore any prefix and postfix.
            if (newValue >= 1000000000000L || newValue < 0)
            {
                Text.text = newValue.TruncateNumberToString();
            }

            else 
            {
                var truncatedText = newValue.TruncateNumberToString();
                // Only the affixes that are set get attached. A prefix with an empty postfix gives
                // the prefix followed by the truncated number.
                if (textPrefix.IsNullOrEmpty() && textPostfix.IsNullOrEmpty())
                {
                    Text.text = truncatedText;
                }

                else if(textPrefix.IsNullOrEmpty())
                {
                    Text.text = truncatedText + textPostfix;
                }

                else if(textPostfix.IsNullOrEmpty())
                {
                    Text.text = textPrefix + truncatedText;
                }

                else
                {
                    Text.text = textPrefix + truncatedText + textPostfix;
                }
            }
        }
    }
}
