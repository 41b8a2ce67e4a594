/*
 * Drives a chat entry bar: it keeps a remaining-character counter and its colour in step with the
 * input field, and raises a static typing event when the text switches between empty and
 * non-empty. It sends non-empty text to _chatService on a button press or on the keyboard's Done.
 * On mobile it slides the bar up above the on-screen keyboard and back down once the keyboard
 * hides. Awake wires the listeners and records the bar's starting position. Update watches for the
 * keyboard and starts WaitForKeyboardOpening, which measures the keyboard height and starts
 * RepositionContent. Update checks _keyboardOpen before starting another cycle; it is set once the
 * height is known and cleared when the bar is back in place.
 */
using System.Collections;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Text = UnityEngine.UI.Text;


namespace DraroZo.Avatar
{
    public partial class ChatInputBar : AvatarMonoBehaviour
    {
        /// <summary>
        /// Signature for TypingStateUpdated: true means the field has just become non-empty, false
        /// that it has just become empty.
        /// </summary>
        public delegate void TypingIndicatorEventHandler(bool isTyping);
        
        [Header("Elements")]
        [SerializeField] private CanvasScaler  _scaler               = null;
        [SerializeField] private GameObject    _charLimitDisplay     = null;
        [SerializeField] private TextMeshProUGUI _charLimitLabel       = null;
        [SerializeField] private AvatarInputFieldTMPro _inputField   = null;
        [SerializeField] private Button        _sendMessageButton    = null;

        [Header("Settings")]
        [SerializeField] private bool          _sendMessageOnDone    = true;
        [SerializeField] private Color         _messageLengthOKColour = Color.white;
        [SerializeField] private Color         _charLimitColour      = Color.white;
        /// <summary>
        /// Seconds taken by each slide, up and back down.
        /// </summary>
        [SerializeField] private float _contentAdjustmentTime        = 0.2f;

        /// <summary>
        /// Whether the last text seen was non-empty, so the typing event fires only on a change
        /// rather than on every keystroke.
        /// </summary>
        private                  bool          _isTyping;
        private                  bool          _keyboardOpen;
        private                  RectTransform _thisRectTransform;
        private                  Coroutine     _keyboardRepositionRoutine;
        /// <summary>
        /// Captured in Awake. Both slides are measured from it, so repeated keyboard openings never
        /// stack their offsets.
        /// </summary>
        private                  Vector2       _chatInputBarOriginalPosition;

        /// <summary>
        /// Static, so a subscriber hears from every ChatInputBar without needing a reference to
        /// one.
        /// </summary>
        public static event TypingIndicatorEventHandler TypingStateUpdated;
        
        public AvatarInputFieldTMPro InputField => _inputField;

        private void Awake()
        {
            _isTyping     = false;
            _keyboardOpen = false;

            _thisRectTransform = gameObject.transform as RectTransform;
            if (_thisRectTransform != null)
            {
                _chatInputBarOriginalPosition = _thisRectTransform.anchoredPosition;
            }
            
            if (_inputField != null)
            {
                _inputField.onValueChanged.AddListener(UpdateCharLimitDisplay);
                if (_sendMessageOnDone)
                {
                    // Done sends the message only if _sendMessageOnDone is set when Awake runs;
                    // changing the flag later does not hook or unhook it.
                    _inputField.KeyboardDone += SendTownMessage;
                }
            }
            
            // The label starts at the full limit, for example "200" for a limit of 200, or "0"
            // with no field assigned.
            UIUtils.SetText(_charLimitLabel, _inputField != null ? _inputField.characterLimit.ToString() : "0");
            UIUtils.AddAction(_sendMessageButton, SendTownMessage);
        }

        private void Update()
        {
            // Polled each frame, because keyboard visibility is read from TouchScreenKeyboard here
            // rather than delivered as an event.
            if (!_keyboardOpen && TouchScreenKeyboard.visible)
            {
                StartCoroutine(WaitForKeyboardOpening());
            }
        }

        private void OnDestroy()
        {
            if (_inputField != null)
            {
                // Unhooks the Done handler added in Awake, so the field stops calling into a
                // destroyed bar.
                _inputField.KeyboardDone -= SendTownMessage;
            }
        }

        private void UpdateCharLimitDisplay(string input)
        {
            // At or over the limit the label takes the limit colour. The colour is only written
            // when it actually differs.
            if (input.Length >= _inputField.characterLimit)
            {
                if (_charLimitLabel.color != _charLimitColour)
                {
                    UIUtils.SetColor(_charLimitLabel, _charLimitColour);    
                }
            }
            else
            {
                if (_charLimitLabel.color != _messageLengthOKColour)
                {
                    UIUtils.SetColor(_charLimitLabel, _messageLengthOKColour);
                }
            }

            // Shows the remaining count: with a limit of 200 and 37 characters typed, this shows
            // 163.
            UIUtils.SetText(_charLimitLabel, (_inputField.characterLimit - input.Length).ToString());
            // Compares the old state with the current emptiness. On the first character, false !=
            // true, so the state flips and true is raised; later characters raise nothing until
            // the field empties again.
            if (_isTyping != input.Length > 0)
            {
                _isTyping = !_isTyping;
                if (TypingStateUpdated != null)
                {
                    TypingStateUpdated(_isTyping);
                }
            }
        }
        
        private void SendTownMessage()
        {
            if (_inputField == null)
            {
                Debug.LogError("ChatInputBar -- Missing InputField reference");
                return;
            }

            if (_chatService == null)
            {
                Debug.LogError("ChatInputBar -- Unable to access Chat Service");
                return;
            }
			
            // Empty text is dropped silently, with no error logged.
            if (string.IsNullOrEmpty(_inputField.text))
            {
                return;
            }

            _chatService.SendTownChatMessage(_inputField.text);
            // Clearing goes through EmptyInputField, so the counter resets and, if text was
            // present, a false typing event fires.
            EmptyInputField();
        }

        public void EmptyInputField()
        {
            if (_inputField != null)
            {
                _inputField.text = string.Empty;
                UpdateCharLimitDisplay(_inputField.text);
            }
        }

        public void SelectInputBar()
        {
            if (_inputField != null)
            {
                _inputField.Select();
            }
        }

        /// <summary>
        /// With closeKeyboard false, the text is cleared but the keyboard and the field's active
        /// state are left alone.
        /// </summary>
        public void DeselectInputBar(bool closeKeyboard = true)
        {
            if (_inputField != null)
            {
                EmptyInputField();
                if (closeKeyboard)
                {
                    _inputField.CloseKeyboard();
                }
            }
        }

        private IEnumerator WaitForKeyboardOpening()
        {
            // On non-mobile platforms the bar is never moved.
            if (!Application.isMobilePlatform)
            {
                yield break;
            }
			
            // The keyboard can report visible before its area has a height; waiting until the
            // height is nonzero avoids a move of zero.
            while (TouchScreenKeyboard.area.height == 0f)
            {
                yield return new WaitForEndOfFrame();
            }

            _keyboardOpen = true;
            
            var referenceHeight = _scaler != null ? _scaler.referenceResolution.y : 1f;
            // Converts keyboard pixels into canvas reference units. For example, a 600 px keyboard
            // on a 2400 px screen with reference height 1920 gives 600 * 1920 / 2400 = 480.
            var offset          = TouchScreenKeyboard.area.height * referenceHeight / Screen.height;
            
            _keyboardRepositionRoutine = StartCoroutine(RepositionContent(offset));
        }

        private IEnumerator RepositionContent(float offset)
        {
            if (_thisRectTransform == null) yield break;

            // The target sits straight above the original position by the keyboard offset.
            var targetPosition = _chatInputBarOriginalPosition + new Vector2(0f, offset);

            float t = 0f;
            float lerpFactor;
            // If the bar is already at the target, the rise is skipped and t stays 0.
            if (_thisRectTransform.anchoredPosition != targetPosition)
            {
                // The rise stops early if the keyboard hides mid-slide.
                while (t < _contentAdjustmentTime && TouchScreenKeyboard.visible)
                {
                    t += Time.deltaTime;
                    lerpFactor = Mathf.Clamp01(t/_contentAdjustmentTime);
                    _thisRectTransform.anchoredPosition = Vector2.Lerp(_chatInputBarOriginalPosition, targetPosition, lerpFactor);
                    yield return new WaitForEndOfFrame();
                }
            }

            // Holds the bar up for as long as the keyboard stays visible.
            while (TouchScreenKeyboard.visible)
            {
                yield return new WaitForEndOfFrame();
            }
			
            // using the target location as the lerp start, so the lerp goes back from where it last was.
            targetPosition = _thisRectTransform.anchoredPosition;
            
            // lerp back to the original position even if the keyboard doesn't exist anymore :(
            var remainingTime = t < _contentAdjustmentTime ? _contentAdjustmentTime - t : _contentAdjustmentTime;
            // The return slide starts from wherever the bar stopped and always lasts the full
            // _contentAdjustmentTime.
            t                 = 0f;
            while (t < _contentAdjustmentTime)
            {
                t += Time.deltaTime;
                lerpFactor = Mathf.Clamp01(t/_contentAdjustmentTime);
                _thisRectTransform.anchoredPosition = Vector2.Lerp(targetPosition, _chatInputBarOriginalPosition, lerpFactor);
                yield return new WaitForEndOfFrame();
            }

            // Cleared only here, so the next keyboard opening can start a new cycle.
            _keyboardOpen = false;
        }
    }
}
