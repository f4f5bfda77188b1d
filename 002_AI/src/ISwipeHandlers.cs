using UnityEngine.EventSystems;

#region Swipe Handlers
/// <summary>
/// Left-to-right swipe; each swipe direction has its own interface so a handler can listen for only
/// the directions it needs.
/// </summary>
public interface ISwipeLTRHandler : IEventSystemHandler
{
	/// <summary>
	/// Receives the event data together with the scroll rect that raised the swipe.
	/// </summary>
	void OnSwipeLTR(TouchPadEventData data);
}

public interface ISwipeRTLHandler : IEventSystemHandler
{
	// functions that can be called via the messaging system
	void OnSwipeRTL(TouchPadEventData data);
}

public interface ISwipeTTBHandler : IEventSystemHandler
{
	// functions that can be called via the messaging system
	void OnSwipeTTB(TouchPadEventData data);
}

public interface ISwipeBTTHandler : IEventSystemHandler
{
	// functions that can be called via the messaging system
	void OnSwipeBTT(TouchPadEventData data);
}
#endregion Swipe Handlers

#region Touch Event Handlers
/// <summary>
/// Touch handlers extend IEventSystemHandler so the Unity event system can find and dispatch to
/// them.
/// </summary>
public interface ITouchPadTouchHandler : IEventSystemHandler
{
	void OnTouchPadTouch(TouchPadEventData data);
}

public interface ITouchPadPressHandler : IEventSystemHandler
{
	void OnTouchPadPress(TouchPadEventData data);
}

public interface ITouchPadDownHandler : IEventSystemHandler
{
	void OnTouchPadDown(TouchPadEventData data);
}

public interface ITouchPadUpHandler : IEventSystemHandler
{
	void OnTouchPadUp(TouchPadEventData data);
}

public interface ITouchPadTouchDownHandler : IEventSystemHandler
{
	void OnTouchPadTouchDown(TouchPadEventData data);
}

public interface ITouchPadTouchUpHandler : IEventSystemHandler
{
	void OnTouchPadTouchUp(TouchPadEventData data);
}

#endregion Touch Event Handlers
