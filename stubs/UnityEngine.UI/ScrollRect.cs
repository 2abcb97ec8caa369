// Stand-in for Unity UI's ScrollRect and Scrollbar (UnityEngine.UI): the content/viewport/scrollbar
// references and settings. Scrolling position is real for a content anchored at the viewport top (as
// the plugin sets it up): normalized 1 is the top, 0 shows the bottom of the content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public RectTransform handleRect { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; } = ScrollbarVisibility.AutoHideAndExpandViewport;

        // How far the content reaches below the viewport; 0 when it fits.
        private float Hidden => content == null || viewport == null ? 0f : Mathf.Max(0f, content.rect.height - viewport.rect.height);

        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = Hidden;
                return hidden <= 0f ? 1f : 1f - content.anchoredPosition.y / hidden;
            }
            set
            {
                if (content == null) return;
                if (movementType == MovementType.Clamped) value = Mathf.Clamp01(value);
                var position = content.anchoredPosition;
                content.anchoredPosition = new Vector2(position.x, (1f - value) * Hidden);
            }
        }
    }
}
