// Stand-in for Unity UI's InputField (UnityEngine.UI): the text with its character limit, the
// value-changed and end-edit events, focus (activation) and the child Text/placeholder it keeps up to
// date. Characters arrive through TypeCharacter (UiDriver.Type); while focused, keys are read from
// Input in LateUpdate: letter, digit and space keys type, Backspace deletes, Enter ends a single-line
// edit, Escape cancels back to the text the edit started with. As in Unity, focusing selects all
// text, so the first keystroke replaces it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard }
        public enum LineType { SingleLine, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";
        private string _textAtActivation = "";
        private int _characterLimit;
        private bool _focused, _allSelected;
        private Graphic _placeholder;
        private Text _textComponent;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; } = ContentType.Standard;
        public LineType lineType { get; set; } = LineType.SingleLine;
        public bool readOnly { get; set; }
        public bool isFocused => _focused;

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        // 0 means no limit; lowering the limit cuts the current text, as in Unity.
        public int characterLimit
        {
            get => _characterLimit;
            set
            {
                _characterLimit = System.Math.Max(0, value);
                if (_characterLimit > 0 && _text.Length > _characterLimit) SetText(_text, true);
            }
        }

        public Text textComponent
        {
            get => _textComponent;
            set { _textComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get => _placeholder;
            set { _placeholder = value; UpdateLabel(); }
        }

        public void SetTextWithoutNotify(string value) => SetText(value, false);

        public void ActivateInputField()
        {
            if (_focused || !IsInteractable()) return;
            _focused = true; _allSelected = true; _textAtActivation = _text;
        }

        public void DeactivateInputField()
        {
            if (!_focused) return;
            _focused = false; _allSelected = false;
            onEndEdit.Invoke(_text);
        }

        internal override void Selected() => ActivateInputField();
        internal override void Deselected() => DeactivateInputField();

        // One keystroke from the keyboard while focused. Returns false if the field did not take it.
        internal bool TypeCharacter(char c)
        {
            if (!_focused || readOnly) return false;
            if (c == '\r') c = '\n';
            // Enter in a single-line field ends the edit instead of adding a line.
            if (c == '\n' && lineType == LineType.SingleLine) { DeactivateInputField(); return true; }
            if (c != '\n' && char.IsControl(c)) return false;
            string next = _allSelected ? c.ToString() : _text + c;
            _allSelected = false;
            if (_characterLimit > 0 && next.Length > _characterLimit) return false;
            SetText(next, true);
            return true;
        }

        // Backspace: deletes the selection (all text right after focusing) or the last character.
        internal bool Backspace()
        {
            if (!_focused || readOnly) return false;
            string next = _allSelected || _text.Length == 0 ? "" : _text.Substring(0, _text.Length - 1);
            _allSelected = false;
            SetText(next, true);
            return true;
        }

        private void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (lineType == LineType.SingleLine) value = value.Replace("\r", "").Replace("\n", "");
            if (_characterLimit > 0 && value.Length > _characterLimit) value = value.Substring(0, _characterLimit);
            if (value == _text) { UpdateLabel(); return; }
            _text = value;
            UpdateLabel();
            if (notify) onValueChanged.Invoke(_text);
        }

        private void UpdateLabel()
        {
            if (_textComponent != null) _textComponent.text = _text;
            if (_placeholder != null) _placeholder.enabled = _text.Length == 0;
        }

        private void LateUpdate()
        {
            if (!_focused) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape cancels: the text goes back to what it was when the edit began.
                SetText(_textAtActivation, true);
                DeactivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace)) Backspace();
            else if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && lineType == LineType.SingleLine)
                DeactivateInputField();
            else
            {
                // Letter, digit and space keys type their character (Shift for capitals), as the
                // keyboard's text input does in Unity.
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                for (var key = KeyCode.A; key <= KeyCode.Z; key++)
                    if (Input.GetKeyDown(key)) TypeCharacter((char)((shift ? 'A' : 'a') + (key - KeyCode.A)));
                for (var key = KeyCode.Alpha0; key <= KeyCode.Alpha9; key++)
                    if (Input.GetKeyDown(key)) TypeCharacter((char)('0' + (key - KeyCode.Alpha0)));
                if (Input.GetKeyDown(KeyCode.Space)) TypeCharacter(' ');
            }
        }

        private void OnDisable() => DeactivateInputField();
    }
}
