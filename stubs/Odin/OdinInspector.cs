// Stand-in for Sirenix Odin Inspector: the inspector attributes the game puts on its members (no behaviour outside the editor).
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small = 0, Medium = 22, Large = 31, Gigantic = 62 }
    public enum InfoMessageType { None, Info, Warning, Error }
    public enum InlineEditorModes { GUIOnly, GUIAndHeader, GUIAndPreview, SmallPreview, LargePreview, FullEditor }
    public enum InlineEditorObjectFieldModes { Boxed, Foldout, Hidden, CompletelyHidden }
    public enum ObjectFieldAlignment { Left, Center, Right }
    public enum DictionaryDisplayOptions { OneLine, Foldout, CollapsedFoldout, ExpandedFoldout }
    public enum TitleAlignments { Left, Centered, Right, Split }

    /// <summary>
    /// Every attribute below inherits this usage, so any of them compiles on any kind of member and
    /// more than once. The public Odin attributes each declare their own AttributeUsage, and many
    /// of them allow only one use per member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public abstract class OdinAttribute : Attribute { }

    public abstract class PropertyGroupAttribute : OdinAttribute
    {
        public string GroupID, GroupName;
        public float Order;
        protected PropertyGroupAttribute(string groupId, float order = 0)
        {
            GroupID = groupId; Order = order;
            int i = groupId == null ? -1 : groupId.LastIndexOf('/');
            GroupName = i < 0 ? groupId : groupId.Substring(i + 1);
        }
    }

    public sealed class TabGroupAttribute : PropertyGroupAttribute
    {
        public string TabName;
        public bool UseFixedHeight;
        public TabGroupAttribute(string tab, bool useFixedHeight = false, float order = 0) : this("_DefaultTabGroup", tab, useFixedHeight, order) { }
        public TabGroupAttribute(string group, string tab, bool useFixedHeight = false, float order = 0) : base(group, order) { TabName = tab; UseFixedHeight = useFixedHeight; }
    }
    public sealed class BoxGroupAttribute : PropertyGroupAttribute
    {
        public bool ShowLabel, CenterLabel;
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0) : base(group, order) { ShowLabel = showLabel; CenterLabel = centerLabel; }
    }
    public sealed class HorizontalGroupAttribute : PropertyGroupAttribute
    {
        public float Width, MinWidth, LabelWidth, PaddingLeft, PaddingRight;
        public int MarginLeft, MarginRight;
        public HorizontalGroupAttribute(string group = "_DefaultHorizontalGroup", float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0) : base(group, order)
        { Width = width; MarginLeft = marginLeft; MarginRight = marginRight; }
    }
    public sealed class VerticalGroupAttribute : PropertyGroupAttribute
    {
        public float PaddingTop, PaddingBottom;
        public VerticalGroupAttribute(string groupId = "_DefaultVerticalGroup", float order = 0) : base(groupId, order) { }
    }
    public sealed class ButtonGroupAttribute : PropertyGroupAttribute
    {
        public ButtonGroupAttribute(string group = "_DefaultGroup", float order = 0) : base(group, order) { }
    }

    public sealed class ButtonAttribute : OdinAttribute
    {
        public string Name;
        public int ButtonHeight;
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { Name = name; }
        public ButtonAttribute(ButtonSizes size) { ButtonHeight = (int)size; }
        public ButtonAttribute(string name, ButtonSizes buttonSize) { Name = name; ButtonHeight = (int)buttonSize; }
        public ButtonAttribute(string name, int buttonSize) { Name = name; ButtonHeight = buttonSize; }
    }

    public sealed class PropertySpaceAttribute : OdinAttribute
    {
        public float SpaceBefore, SpaceAfter;
        public PropertySpaceAttribute() { SpaceBefore = 8; }
        public PropertySpaceAttribute(float spaceBefore) { SpaceBefore = spaceBefore; }
        public PropertySpaceAttribute(float spaceBefore, float spaceAfter) { SpaceBefore = spaceBefore; SpaceAfter = spaceAfter; }
    }

    public sealed class ListDrawerSettingsAttribute : OdinAttribute
    {
        public bool AlwaysAddDefaultValue, DraggableItems = true, ShowIndexLabels, HideAddButton, HideRemoveButton, Expanded, IsReadOnly, ShowPaging = true;
        public int NumberOfItemsPerPage;
        public string CustomAddFunction, OnBeginListElementGUI, OnEndListElementGUI, ListElementLabelName;
    }

    public sealed class DictionaryDrawerSettingsAttribute : OdinAttribute
    {
        public string KeyLabel = "Key", ValueLabel = "Value";
        public DictionaryDisplayOptions DisplayMode;
    }

    public sealed class LabelTextAttribute : OdinAttribute
    {
        public string Text;
        public LabelTextAttribute(string text) { Text = text; }
    }
    public sealed class LabelWidthAttribute : OdinAttribute
    {
        public float Width;
        public LabelWidthAttribute(float width) { Width = width; }
    }
    public sealed class SuffixLabelAttribute : OdinAttribute
    {
        public string Label;
        public bool Overlay;
        public SuffixLabelAttribute(string label, bool overlay = false) { Label = label; Overlay = overlay; }
    }
    public sealed class TitleAttribute : OdinAttribute
    {
        public string Title, Subtitle;
        public bool Bold = true, HorizontalLine = true;
        public TitleAlignments TitleAlignment;
        public TitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true)
        { Title = title; Subtitle = subtitle; TitleAlignment = titleAlignment; HorizontalLine = horizontalLine; Bold = bold; }
    }
    public sealed class PropertyTooltipAttribute : OdinAttribute
    {
        public string Tooltip;
        public PropertyTooltipAttribute(string tooltip) { Tooltip = tooltip; }
    }
    public sealed class InfoBoxAttribute : OdinAttribute
    {
        public string Message, VisibleIf;
        public InfoMessageType InfoMessageType;
        public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info, string visibleIfMemberName = null)
        { Message = message; InfoMessageType = infoMessageType; VisibleIf = visibleIfMemberName; }
    }
    public sealed class ValidateInputAttribute : OdinAttribute
    {
        public string Condition, DefaultMessage;
        public InfoMessageType MessageType;
        public ValidateInputAttribute(string condition, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error)
        { Condition = condition; DefaultMessage = defaultMessage; MessageType = messageType; }
    }

    public abstract class ConditionAttribute : OdinAttribute
    {
        public string Condition;
        public object Value;
        public bool Animate;
        protected ConditionAttribute(string condition, object value, bool animate) { Condition = condition; Value = value; Animate = animate; }
    }
    public sealed class ShowIfAttribute : ConditionAttribute
    {
        public ShowIfAttribute(string condition, bool animate = true) : base(condition, null, animate) { }
        public ShowIfAttribute(string condition, object optionalValue, bool animate = true) : base(condition, optionalValue, animate) { }
    }
    public sealed class HideIfAttribute : ConditionAttribute
    {
        public HideIfAttribute(string condition, bool animate = true) : base(condition, null, animate) { }
        public HideIfAttribute(string condition, object optionalValue, bool animate = true) : base(condition, optionalValue, animate) { }
    }
    public sealed class OnValueChangedAttribute : OdinAttribute
    {
        public string Action;
        public bool IncludeChildren;
        public OnValueChangedAttribute(string action, bool includeChildren = false) { Action = action; IncludeChildren = includeChildren; }
    }
    public sealed class ValueDropdownAttribute : OdinAttribute
    {
        public string ValuesGetter;
        public ValueDropdownAttribute(string valuesGetter) { ValuesGetter = valuesGetter; }
    }
    public sealed class CustomValueDrawerAttribute : OdinAttribute
    {
        public string Action;
        public CustomValueDrawerAttribute(string action) { Action = action; }
    }
    public sealed class OnInspectorGUIAttribute : OdinAttribute { }

    /// <summary>
    /// The colour is kept as four floats, with A defaulting to 1, while Odin's attribute keeps a
    /// UnityEngine.Color together with the GetColor member name.
    /// </summary>
    public sealed class GUIColorAttribute : OdinAttribute
    {
        public float R, G, B, A = 1;
        public string GetColor;
        public GUIColorAttribute(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
        public GUIColorAttribute(string getColor) { GetColor = getColor; }
    }
    public sealed class InlineEditorAttribute : OdinAttribute
    {
        public bool Expanded, DrawHeader = true, DrawGUI = true, DrawPreview;
        public float PreviewWidth = 100, PreviewHeight = 35;
        public InlineEditorObjectFieldModes ObjectFieldMode;
        public InlineEditorModes Mode;
        public InlineEditorAttribute(InlineEditorModes inlineEditorMode = InlineEditorModes.GUIAndHeader, InlineEditorObjectFieldModes objectFieldMode = InlineEditorObjectFieldModes.Boxed)
        { Mode = inlineEditorMode; ObjectFieldMode = objectFieldMode; }
        public InlineEditorAttribute(InlineEditorObjectFieldModes objectFieldMode) : this(InlineEditorModes.GUIAndHeader, objectFieldMode) { }
    }
    public sealed class PreviewFieldAttribute : OdinAttribute
    {
        public float Height;
        public ObjectFieldAlignment Alignment;
    }

    public sealed class PropertyOrderAttribute : OdinAttribute
    {
        public float Order;
        public PropertyOrderAttribute() { }
        public PropertyOrderAttribute(float order) { Order = order; }
    }
    public sealed class IndentAttribute : OdinAttribute
    {
        public int IndentLevel;
        public IndentAttribute(int indentLevel = 1) { IndentLevel = indentLevel; }
    }
    public sealed class MinValueAttribute : OdinAttribute
    {
        public double MinValue;
        public MinValueAttribute(double minValue) { MinValue = minValue; }
    }
    public sealed class MaxValueAttribute : OdinAttribute
    {
        public double MaxValue;
        public MaxValueAttribute(double maxValue) { MaxValue = maxValue; }
    }
    public sealed class PropertyRangeAttribute : OdinAttribute
    {
        public double Min, Max;
        public PropertyRangeAttribute(double min, double max) { Min = Math.Min(min, max); Max = Math.Max(min, max); }
    }
    public sealed class MultiLinePropertyAttribute : OdinAttribute
    {
        public int Lines;
        public MultiLinePropertyAttribute(int lines = 3) { Lines = Math.Max(1, lines); }
    }
    public sealed class DisplayAsStringAttribute : OdinAttribute
    {
        public bool Overflow = true;
        public DisplayAsStringAttribute() { }
        public DisplayAsStringAttribute(bool overflow) { Overflow = overflow; }
    }

    public sealed class ReadOnlyAttribute : OdinAttribute { }
    public sealed class ShowInInspectorAttribute : OdinAttribute { }
    public sealed class HideLabelAttribute : OdinAttribute { }
    public sealed class InlinePropertyAttribute : OdinAttribute { public int LabelWidth; }
    public sealed class AssetsOnlyAttribute : OdinAttribute { }
    public sealed class DrawWithUnityAttribute : OdinAttribute { }
    public sealed class DelayedPropertyAttribute : OdinAttribute { }
    public sealed class HideInEditorModeAttribute : OdinAttribute { }
    public sealed class HideInPlayModeAttribute : OdinAttribute { }
    public sealed class DisableInInlineEditorsAttribute : OdinAttribute { }
}
