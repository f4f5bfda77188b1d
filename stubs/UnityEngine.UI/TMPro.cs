// Stand-in for TextMesh Pro: text components, text info (plain fixed-advance layout), input field, links.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public abstract class TMP_Asset : ScriptableObject { public int hashCode; public Material material; }
    public class TMP_SpriteAsset : TMP_Asset { public Texture spriteSheet; public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>(); }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index, stringLength, lineNumber, pageNumber, materialReferenceIndex, vertexIndex;
        public bool isVisible;
        public float pointSize;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
        public Color32 color;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Vector4[] uvs0;
        public Color32[] colors32;
        public int[] triangles;
    }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode, linkIdFirstCharacterIndex, linkIdLength, linkTextfirstCharacterIndex, linkTextLength;
        internal string id, linkText;
        public string GetLinkID() => id ?? string.Empty;
        public string GetLinkText() => linkText ?? string.Empty;
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spriteCount, spaceCount, wordCount, linkCount, lineCount, pageCount, materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
        public void Clear() { characterCount = spriteCount = spaceCount = wordCount = linkCount = lineCount = pageCount = 0; }
    }

    // Text values are kept; the "mesh" is a plain fixed-advance layout: each character is fontSize/2 wide,
    // each line fontSize high (plus lineSpacing), laid from the rect's top-left corner.
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36, m_fontSizeMin = 18, m_fontSizeMax = 72, m_lineSpacing;
        [SerializeField] protected bool m_enableAutoSizing, m_isRichText = true;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected Vector4 m_margin;
        protected Material m_fontMaterial;
        protected TMP_TextInfo m_textInfo;
        bool m_textDirty = true;

        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value ?? string.Empty; m_textDirty = true; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; m_textDirty = true; SetVerticesDirty(); } }
        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        /// <summary>
        /// Auto-sizing is stored but never applied in this stub, so the font size stays fixed at
        /// fontSize; TextMesh Pro shrinks or grows the size between fontSizeMin and fontSizeMax to
        /// fit the rect.
        /// </summary>
        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
        public bool richText { get => m_isRichText; set { m_isRichText = value; m_textDirty = true; } }
        public float lineSpacing { get => m_lineSpacing; set { m_lineSpacing = value; m_textDirty = true; } }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        /// <summary>
        /// The limit is stored but ignored here: the layout and each character's isVisible flag do
        /// not depend on it. TextMesh Pro hides the characters past this count.
        /// </summary>
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set { m_spriteAsset = value; SetVerticesDirty(); } }
        public Color32 faceColor { get => m_faceColor; set { m_faceColor = value; SetMaterialDirty(); } }
        public Material fontSharedMaterial { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
        // The instance material of this text (made once from the shared one).
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null) m_fontMaterial = m_Material != null ? new Material(m_Material) : new Material(Shader.Find("TextMeshPro/Distance Field"));
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; SetMaterialDirty(); }
        }
        public TMP_TextInfo textInfo { get { if (m_textInfo == null || m_textDirty) ForceMeshUpdate(); return m_textInfo; } }

        /// <summary>
        /// Every character gets the same advance of half the font size, so all layout, size and
        /// hit-test results here come from a fixed grid; TextMesh Pro measures each glyph from the
        /// font asset's metrics and kerning.
        /// </summary>
        float Advance => m_fontSize * 0.5f;
        float LineHeight => m_fontSize * (1f + m_lineSpacing / 100f);
        public float preferredWidth { get { float w = 0; foreach (var l in GetParsedText().Split('\n')) w = Mathf.Max(w, l.Length * Advance); return w + m_margin.x + m_margin.z; } }
        public float preferredHeight => GetParsedText().Split('\n').Length * LineHeight + m_margin.y + m_margin.w;
        public float renderedWidth => GetParsedText().Length == 0 ? 0 : preferredWidth - m_margin.x - m_margin.z;
        public float renderedHeight => GetParsedText().Length == 0 ? 0 : preferredHeight - m_margin.y - m_margin.w;
        public bool isTextOverflowing => rectTransform != null && (preferredWidth > rectTransform.rect.width || preferredHeight > rectTransform.rect.height);
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1);
        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);
        // "{i}" or "{i:2}" (digits after the point) take float arguments.
        static string Format(string s, params float[] args)
            => Regex.Replace(s ?? "", @"\{(\d)(?::(\d))?\}", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i >= args.Length) return m.Value;
                return m.Groups[2].Success ? args[i].ToString("F" + m.Groups[2].Value) : args[i].ToString("0.###");
            });

        static readonly Regex s_Tag = new Regex(@"<[^<>]*>");
        public string GetParsedText() => m_isRichText ? s_Tag.Replace(m_text ?? "", "") : m_text ?? "";

        // Rebuilds textInfo: characters without rich-text tags, links from <link="id">…</link>, one quad each.
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var info = m_textInfo ??= new TMP_TextInfo(this);
            info.Clear();
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            string src = m_text ?? "";
            int line = 0, col = 0, openLink = -1;
            var r = rectTransform != null ? rectTransform.rect : default;
            Color32 c = color;
            for (int i = 0; i < src.Length; i++)
            {
                if (m_isRichText && src[i] == '<')
                {
                    int end = src.IndexOf('>', i);
                    if (end > i)
                    {
                        string tag = src.Substring(i + 1, end - i - 1);
                        var lm = Regex.Match(tag, "^link=\"?([^\"]*)\"?$");
                        if (lm.Success) { links.Add(new TMP_LinkInfo { textComponent = this, id = lm.Groups[1].Value, hashCode = lm.Groups[1].Value.GetHashCode(), linkIdFirstCharacterIndex = i + 6, linkIdLength = lm.Groups[1].Length, linkTextfirstCharacterIndex = chars.Count }); openLink = links.Count - 1; }
                        else if (tag == "/link" && openLink >= 0) { var l = links[openLink]; l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex; links[openLink] = l; openLink = -1; }
                        i = end;
                        continue;
                    }
                }
                char ch = src[i];
                float x = r.xMin + m_margin.x + col * Advance, y = r.yMax - m_margin.y - line * LineHeight;
                chars.Add(new TMP_CharacterInfo
                {
                    character = ch, index = i, stringLength = 1, lineNumber = line, materialReferenceIndex = 0, vertexIndex = chars.Count * 4,
                    isVisible = !char.IsWhiteSpace(ch), pointSize = m_fontSize, color = c,
                    bottomLeft = new Vector3(x, y - m_fontSize), topLeft = new Vector3(x, y), topRight = new Vector3(x + Advance, y), bottomRight = new Vector3(x + Advance, y - m_fontSize)
                });
                if (ch == ' ') info.spaceCount++;
                if (ch == '\n') { line++; col = 0; } else col++;
            }
            if (openLink >= 0) { var l = links[openLink]; l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex; links[openLink] = l; }
            info.characterCount = chars.Count;
            info.characterInfo = chars.Count > 0 ? chars.ToArray() : new TMP_CharacterInfo[8];
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            info.lineCount = chars.Count > 0 ? line + 1 : 0;
            info.pageCount = 1;
            info.materialCount = 1;
            info.wordCount = GetParsedText().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            var colors = new Color32[chars.Count * 4];
            var verts = new Vector3[chars.Count * 4];
            for (int i = 0; i < chars.Count; i++)
            {
                for (int k = 0; k < 4; k++) colors[i * 4 + k] = c;
                verts[i * 4] = chars[i].bottomLeft; verts[i * 4 + 1] = chars[i].topLeft; verts[i * 4 + 2] = chars[i].topRight; verts[i * 4 + 3] = chars[i].bottomRight;
            }
            // The mesh info here has no Mesh, no triangles and all-zero UVs. Only the vertex
            // positions and colors are filled in. TextMesh Pro fills a real mesh per material with
            // triangles and glyph UVs.
            info.meshInfo = new[] { new TMP_MeshInfo { vertexCount = verts.Length, vertices = verts, colors32 = colors, uvs0 = new Vector4[verts.Length], triangles = Array.Empty<int>() } };
            m_textDirty = false;
        }

        /// <summary>
        /// Both overloads do nothing in this stub, so edits to textInfo vertices or colors never
        /// reach a mesh; TextMesh Pro uploads the modified vertex data to the rendered mesh.
        /// </summary>
        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public virtual void UpdateVertexData() { }
        /// <summary>
        /// The vertex helper is emptied, so this stub draws nothing on screen, whereas TextMesh Pro
        /// renders the text's glyph quads.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        float ILayoutElement.preferredWidth => preferredWidth;
        float ILayoutElement.preferredHeight => preferredHeight;
    }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // The index of the link whose characters hold the point (in the plain layout of TMP_Text), else -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || text.rectTransform == null) return -1;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(text.rectTransform, position, camera, out var p)) return -1;
            var info = text.textInfo;
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                for (int i = link.linkTextfirstCharacterIndex; i < link.linkTextfirstCharacterIndex + link.linkTextLength && i < info.characterCount; i++)
                {
                    var ch = info.characterInfo[i];
                    if (p.x >= ch.bottomLeft.x && p.x <= ch.topRight.x && p.y >= ch.bottomLeft.y && p.y <= ch.topRight.y) return l;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler, IUpdateSelectedHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        int m_Caret, m_Anchor;

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused { get; private set; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int caretPosition { get => m_Caret; set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); m_Anchor = m_Caret; } }
        public int stringPosition { get => m_Caret; set => caretPosition = value; }
        public int selectionAnchorPosition { get => m_Anchor; set => m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); }
        public int selectionFocusPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);
        void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            m_Caret = Mathf.Min(m_Caret, value.Length); m_Anchor = Mathf.Min(m_Anchor, value.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }

        public void ActivateInputField() { if (IsActive() && IsInteractable() && !isFocused) { isFocused = true; m_Caret = m_Anchor = m_Text.Length; } }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            if (clearSelection) m_Anchor = m_Caret;
            m_OnEndEdit.Invoke(m_Text);
        }
        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; }
        public void MoveTextStart(bool shift) { m_Caret = 0; if (!shift) m_Anchor = 0; }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); m_OnDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) { ActivateInputField(); return; }
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
        /// <summary>
        /// The body is empty, so keyboard input while selected never edits the text in this stub;
        /// TextMesh Pro's input field processes typed keys, caret movement and deletion here.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
    }
}
