/*
 * Declares serializable event types that Unity can save and show as inspector fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace EvviNex
{
    [Serializable]
    public class UEvent : UnityEvent { }

    [Serializable]
    public class BEvent : List<UnityEvent> { }

    [Serializable]
    public class UStringEvent : UnityEvent<string> { }
}
