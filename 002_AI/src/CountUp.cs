/*
 * Shows elapsed time in a TextMeshPro label, adding each frame's delta and writing hours, minutes
 * and seconds in place of the identifier in the initial text; UE_Reset restarts from zero.
 */
using UnityEngine;
using TMPro;
using System;

/// <summary>
/// 시간 출력 스크립트
/// </summary>
public class CountUp : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;

    //initial text
    [SerializeField]
    private string _initialText = "Looking... [TIMER]";

    [SerializeField]
    private string _timerStringIdentifier = "[TIMER]";

    [SerializeField]
    private string _timerStringFormat = "{0:D2}:{1:D2}:{2:D2}";

    //state
    private float _time = 0;

    void Update()
    {
        UpdateCount();
    }

    private void UpdateCount()
    {
        _time += Time.deltaTime;

        TimeSpan span = System.TimeSpan.FromSeconds(_time);

        // TimeSpan keeps days apart, so Hours wraps to 0 after 24 hours.
        string result = string.Format(_timerStringFormat, span.Hours, span.Minutes, span.Seconds);

        _text.text = _initialText.Replace(_timerStringIdentifier, result);
    }

    //초기화
    public void UE_Reset()
    {
        _time = 0;
    }
}
