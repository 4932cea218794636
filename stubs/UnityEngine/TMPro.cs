// Stand-in for the Unity engine: TextMeshPro (TMP_Text and its UI and world-space forms, TMP_Dropdown) as state holders.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
    }

    /// <summary>
    /// Text held as set; nothing is laid out or drawn. A change marks havePropertiesChanged until
    /// ForceMeshUpdate.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        bool m_EnableAutoSizing;
        float m_FontSizeMin = 18f;
        float m_FontSizeMax = 72f;
        TextAlignmentOptions m_Alignment = TextAlignmentOptions.TopLeft;
        int m_MaxVisibleCharacters = 99999;
        int m_MaxVisibleWords = 99999;
        int m_MaxVisibleLines = 99999;
        [NonSerialized] bool m_HavePropertiesChanged;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_HavePropertiesChanged = true;
            }
        }
        public bool enableAutoSizing { get => m_EnableAutoSizing; set { if (m_EnableAutoSizing != value) { m_EnableAutoSizing = value; m_HavePropertiesChanged = true; } } }
        public float fontSizeMin { get => m_FontSizeMin; set { if (m_FontSizeMin != value) { m_FontSizeMin = value; m_HavePropertiesChanged = true; } } }
        public float fontSizeMax { get => m_FontSizeMax; set { if (m_FontSizeMax != value) { m_FontSizeMax = value; m_HavePropertiesChanged = true; } } }
        public TextAlignmentOptions alignment { get => m_Alignment; set { if (m_Alignment != value) { m_Alignment = value; m_HavePropertiesChanged = true; } } }
        public int maxVisibleCharacters { get => m_MaxVisibleCharacters; set { if (m_MaxVisibleCharacters != value) { m_MaxVisibleCharacters = value; m_HavePropertiesChanged = true; } } }
        public int maxVisibleWords { get => m_MaxVisibleWords; set { if (m_MaxVisibleWords != value) { m_MaxVisibleWords = value; m_HavePropertiesChanged = true; } } }
        public int maxVisibleLines { get => m_MaxVisibleLines; set { if (m_MaxVisibleLines != value) { m_MaxVisibleLines = value; m_HavePropertiesChanged = true; } } }
        public bool havePropertiesChanged { get => m_HavePropertiesChanged; set => m_HavePropertiesChanged = value; }

        /// <summary>
        /// Regenerates the text mesh now: here only clears havePropertiesChanged.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => m_HavePropertiesChanged = false;
        public virtual void UpdateVertexData() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>
    /// World-space text (drawn by a MeshRenderer in Unity; here only the state).
    /// </summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData(string text) { m_Text = text; }
            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        Graphic m_Placeholder;
        int m_Value;
        List<OptionData> m_Options = new List<OptionData>();
        DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        /// <summary>
        /// With a placeholder the value may be -1 (nothing chosen).
        /// </summary>
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        /// <summary>
        /// Clamped to the options (-1 allowed with a placeholder); ignored while there are no
        /// options.
        /// </summary>
        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, m_Placeholder != null ? -1 : 0, m_Options.Count - 1);
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
    }
}
