// Host-facing helper (not part of Unity): lets the example host read and drive a UI object tree the way
// a player would: list what is visible, click a button by its caption, type into an input field.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public static class UiDriver
    {
        // Each visible text (as shown, without rich-text tags), input field and button under root, in
        // hierarchy order: "text: ...", "field: "..."" (with placeholder, read-only, focused and
        // disabled marks), "button: [caption]" with its icon and " (disabled)" when it cannot be
        // clicked, and "image: sprite" for a shown decorative image (no raycast target, no children).
        // Line breaks are shown as \n.
        public static List<string> Describe(GameObject root)
        {
            var lines = new List<string>();
            if (root != null) Walk(root.transform, lines, null);
            return lines;
        }

        // Clicks the first visible, interactable button whose caption is the given text (exact match
        // first, then ignoring case and outer spaces). False when there is none.
        public static bool Click(GameObject root, string caption)
        {
            if (root == null || caption == null) return false;
            var buttons = new List<Button>();
            Walk(root.transform, null, buttons);
            Button match = null;
            foreach (var button in buttons)
                if (button.IsInteractable() && Caption(button) == caption) { match = button; break; }
            if (match == null)
                foreach (var button in buttons)
                    if (button.IsInteractable() && string.Equals(Caption(button).Trim(), caption.Trim(), StringComparison.OrdinalIgnoreCase)) { match = button; break; }
            return match != null && match.Press();
        }

        // Selects the field (focusing it selects all its text), types the text one character at a
        // time (each firing onValueChanged, as typing does; an empty text deletes the old one), then
        // ends the edit, firing onEndEdit. False when the field is hidden, disabled or read-only, or
        // refused a character.
        public static bool Type(InputField field, string text)
        {
            if (field == null || !field.IsInteractable() || field.readOnly) return false;
            field.Select();
            field.ActivateInputField();
            if (!field.isFocused) return false;
            bool accepted = true;
            if (string.IsNullOrEmpty(text)) accepted = field.Backspace();
            else
                foreach (char c in text)
                {
                    if (!field.isFocused) break;
                    accepted &= field.TypeCharacter(c);
                }
            field.DeactivateInputField();
            return accepted;
        }

        private static void Walk(Transform node, List<string> lines, List<Button> buttons)
        {
            var o = node.gameObject;
            if (!o.activeInHierarchy) return;
            var field = o.GetComponent<InputField>();
            if (field != null && field.enabled)
            {
                lines?.Add(DescribeField(field));
                return;
            }
            var button = o.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                lines?.Add("button: [" + Escape(Caption(button)) + "]" + Icon(o, button.targetGraphic) + (button.IsInteractable() ? "" : " (disabled)"));
                buttons?.Add(button);
                return;
            }
            var text = o.GetComponent<Text>();
            if (text != null && text.enabled && text.Shown().Length > 0) lines?.Add("text: " + Escape(text.Shown()));
            var image = o.GetComponent<Image>();
            if (node.childCount == 0 && image != null && image.enabled && image.sprite != null && !image.raycastTarget) lines?.Add("image: " + image.sprite.name);
            for (int i = 0; i < node.childCount; i++) Walk(node.GetChild(i), lines, buttons);
        }

        private static string DescribeField(InputField field)
        {
            string line = "field: \"" + Escape(field.text) + "\"";
            if (field.text.Length == 0 && field.placeholder is Text hint && hint.text.Length > 0) line += " (placeholder: " + Escape(hint.text) + ")";
            if (field.readOnly) line += " (read-only)";
            if (field.isFocused) line += " (focused)";
            if (!field.IsInteractable()) line += " (disabled)";
            return line;
        }

        // " (icon NAME)" for the first shown image inside a button other than its own background.
        private static string Icon(GameObject o, Graphic background)
        {
            foreach (var image in o.GetComponentsInChildren<Image>())
                if (image != background && image.enabled && image.sprite != null) return " (icon " + image.sprite.name + ")";
            return "";
        }

        // A button's caption is the first visible Text under it.
        private static string Caption(Button button)
        {
            foreach (var text in button.GetComponentsInChildren<Text>())
                if (text.enabled) return text.Shown();
            return "";
        }

        private static string Escape(string value) => value.Replace("\r", "").Replace("\n", "\\n");
    }
}
