// Stand-in for TextMesh Pro (TMPro TMP_Text, TextMeshProUGUI, TMP_InputField): text that holds its value and
// draws nothing, and an input field that holds its text and raises its events (see UnityEngine.UI.InputField).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex _placeholder = new Regex(@"\{([0-2])(?::(\d))?\}");

        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        // As TMP: "{n}" takes argument n rounded to whole units, "{n:d}" with d decimals.
        public void SetText(string text, float arg0, float arg1 = 0f, float arg2 = 0f)
        {
            float[] args = { arg0, arg1, arg2 };
            this.text = _placeholder.Replace(text ?? string.Empty, match =>
            {
                int decimals = match.Groups[2].Success ? match.Groups[2].Value[0] - '0' : 0;
                double value = Math.Round(args[match.Groups[1].Value[0] - '0'], decimals, MidpointRounding.AwayFromZero);
                return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            });
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool _allowInput;
        private bool _shouldActivateNextUpdate;

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    text = m_Text.Substring(0, m_CharacterLimit);
                }
            }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = (value ?? string.Empty).Replace("\0", string.Empty);
                if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                {
                    newText = newText.Substring(0, m_CharacterLimit);
                }
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                UpdateLabel();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused => _allowInput;

        // Focus comes in the next LateUpdate, as in TMP.
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                _shouldActivateNextUpdate = true;
            }
        }

        public void DeactivateInputField()
        {
            _shouldActivateNextUpdate = false;
            if (!_allowInput)
            {
                return;
            }
            _allowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        protected virtual void LateUpdate()
        {
            if (_shouldActivateNextUpdate)
            {
                _shouldActivateNextUpdate = false;
                _allowInput = true;
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// The label gets the text exactly as stored; TMP masks it with asterisks for password
        /// fields, which this stub cannot do because it has no content type.
        /// </summary>
        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }
    }
}
