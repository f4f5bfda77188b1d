/// <summary>A menu the touch pad drives (e.g. a RadialMenu) while it is set on a TouchPadInputController.</summary>
public interface ITouchPadMenu
{
}
