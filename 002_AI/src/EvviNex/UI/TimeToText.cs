/*
 * Shows a duration given in seconds as clock-style text in a TextMeshPro label on the same object.
 * Setting TextNumberValue stores the seconds and calls SetTimeText. SetTimeText skips work when
 * the value matches the last one it handled. Otherwise it builds hour, minute and second parts
 * from a TimeSpan, drops the leading parts for short durations and adds the serialized prefix and
 * postfix.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;
using Sirenix.OdinInspector;
using u;
using System;

namespace EvviNex.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TimeToText : UIBehaviour
    {
        [SerializeField]
        string timeFormat = "hh:mm:tt";

        [SerializeField]
        string textPrefix = "";
        [SerializeField]
        string textPostfix = "";

        /// <summary>
        /// Starts at -1, so the first value set is formatted unless it is itself -1. Afterwards it
        /// holds the last value SetTimeText handled.
        /// </summary>
        double previousTextNumberValue = -1;

        #region Properties

        [ReadOnly]
        [MinValue(double.MinValue)]
        [MaxValue(double.MaxValue)]
        [SerializeField]
        double textNumberValue;
        public double TextNumberValue
        {
            get
            {
                return textNumberValue;
            }

            set
            {
                textNumberValue = value;
                SetTimeText(textNumberValue);
            }
        }

        [SerializeField]
        [MinValue(double.MinValue)]
        [MaxValue(double.MaxValue)]
        double testValue;

        TextMeshProUGUI text;
        public TextMeshProUGUI Text => this.GetComponentIfNull(ref text);

        #endregion

        void SetTimeText(double newTimeValue)
        {
            if (previousTextNumberValue != newTimeValue)
            {
                // Bounded to the range from zero to TimeSpan's largest total seconds before being
                // turned into a TimeSpan.
                newTimeValue = newTimeValue.Clamp(0, TimeSpan.MaxValue.TotalSeconds);
                var t = TimeSpan.FromSeconds(newTimeValue);
                string hours = t.Hours.ToString1Digit() + ":";
                string minutes = t.Minutes.ToString2Digits() + ":";
                string seconds = t.Seconds.ToString2Digits();

                // t.Hours only holds the hours within a day (0 to 23). Durations of a day or more
                // therefore replace the hour part with a fixed marker.
                if (newTimeValue.SecondsToHours() >= 24)
                {
                    hours = "> 24:";
                }

                var totalMinutes = newTimeValue.SecondsToMinutes();
                // Under an hour the hour part is dropped, and under a minute the minute part is
                // dropped too, leaving only the seconds.
                if (totalMinutes < 60)
                {
                    hours = "";
                }

                if (totalMinutes < 60 && newTimeValue < 60)
                {
                    minutes = "";
                }

                var text = hours + minutes + seconds;
                if (textPrefix.IsNullOrEmpty() && textPostfix.IsNullOrEmpty())
                {
                    Text.text = text;
                }

                else if(textPrefix.IsNullOrEmpty())
                {
                    Text.text = text + textPostfix;
                }

                else if(textPostfix.IsNullOrEmpty())
                {
                    Text.text = textPrefix + text;
                }

                else
                {
                    Text.text = textPrefix + text + textPostfix;
                }
            }
            previousTextNumberValue = newTimeValue;
        }
    }
}
