// Stand-in for Unity's UnityEngine.UI.InputField: no keyboard here; it holds its text, raises onValueChanged
// when the text changes, gets focus the frame after ActivateInputField (as Unity does, in LateUpdate) and
// raises onEndEdit when the focus ends.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool _allowInput;
        private bool _shouldActivateNextUpdate;

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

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

        public void ActivateInputField()
        {
            // Unity also requires a text component with a font before it activates. Here only the
            // active and interactable checks are made.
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
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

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
