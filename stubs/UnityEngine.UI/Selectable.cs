// Stand-in for Unity UI's Selectable, ColorBlock and Button (UnityEngine.UI): selection goes through
// EventSystem.current; a button's click runs its onClick listeners only while it is active in the
// hierarchy, enabled and interactable. Colours are kept as values; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;

        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white };
    }

    public class Selectable : UIBehaviour
    {
        private bool _interactable = true;

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value) return;
                _interactable = value;
                // Unity drops the selection from an object that stops being interactable.
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        public virtual bool IsInteractable() => _interactable && isActiveAndEnabled;

        public virtual void Select()
        {
            if (EventSystem.current == null) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // Called by EventSystem when this object gains or loses the selection.
        internal virtual void Selected() { }
        internal virtual void Deselected() { }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A pointer click: the button takes the selection, then its listeners run.
        internal bool Press()
        {
            if (!IsInteractable()) return false;
            Select();
            onClick.Invoke();
            return true;
        }
    }
}
