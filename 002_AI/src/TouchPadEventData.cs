/*
 * Carries the controller that raised a touch-pad event and a 2D touch position, set only by the
 * constructors and exposed read-only.
 */
using NewtonVR;
using UnityEngine;
using UnityEngine.EventSystems;

public struct TouchPadEventData
{
    private TouchPadInputController m_inputController;
    private Vector2 m_position;

    public TouchPadInputController inputController { get { return m_inputController; } }
    public Vector2 position { get { return m_position; } }

    public TouchPadEventData(TouchPadInputController controller, Vector2 pos)
    {
        m_inputController = controller;
        m_position = pos;
    }

    /// <summary>
    /// Reads the position from the hand's touch pad at construction, so later movement does not
    /// change it.
    /// </summary>
    public TouchPadEventData(TouchPadInputController controller, NVRHand hand)
    {
        m_inputController = controller;
        m_position = hand.GetTouchPad();
    }
}
