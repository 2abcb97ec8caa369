// Stand-in for Unity UI's DefaultControls (UnityEngine.UI): builds the scroll view object tree Unity's
// "Scroll View" menu item makes: Viewport with Content, and horizontal and vertical scrollbars each
// with a sliding area and handle, all wired into the ScrollRect. The sprites come from Resources.
namespace UnityEngine.UI
{
    public static class DefaultControls
    {
        public struct Resources
        {
            public Sprite standard;
            public Sprite background;
            public Sprite inputField;
            public Sprite mask;
        }

        private const int UiLayer = 5;

        public static GameObject CreateScrollView(Resources resources)
        {
            var root = Element("Scroll View", null, new Vector2(200f, 200f));
            var image = root.AddComponent<Image>(); image.sprite = resources.background; image.color = new Color(1f, 1f, 1f, 0.392f);
            var scroll = root.AddComponent<ScrollRect>();

            var viewport = Element("Viewport", root.transform, Vector2.zero);
            Stretch(viewport, Vector2.zero, Vector2.one, new Vector2(0f, 1f));
            // Unity's viewport also gets a Mask with showMaskGraphic off, so Content is clipped to
            // it; this stub adds only the Image.
            var viewportImage = viewport.AddComponent<Image>(); viewportImage.sprite = resources.mask;
            var content = Element("Content", viewport.transform, Vector2.zero);
            Stretch(content, new Vector2(0f, 1f), Vector2.one, new Vector2(0f, 1f));
            content.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 300f);

            var horizontal = MakeScrollbar("Scrollbar Horizontal", root.transform, resources);
            Stretch(horizontal.gameObject, Vector2.zero, new Vector2(1f, 0f), Vector2.zero);
            horizontal.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 20f);
            // Unity sets this scrollbar's direction to BottomToTop; this stub leaves the Scrollbar
            // at its default direction.
            var vertical = MakeScrollbar("Scrollbar Vertical", root.transform, resources);
            Stretch(vertical.gameObject, new Vector2(1f, 0f), Vector2.one, Vector2.one);
            vertical.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 0f);

            scroll.content = content.GetComponent<RectTransform>();
            scroll.viewport = viewport.GetComponent<RectTransform>();
            scroll.horizontalScrollbar = horizontal;
            scroll.verticalScrollbar = vertical;
            return root;
        }

        private static Scrollbar MakeScrollbar(string name, Transform parent, Resources resources)
        {
            var bar = Element(name, parent, Vector2.zero);
            var track = bar.AddComponent<Image>(); track.sprite = resources.background;
            var area = Element("Sliding Area", bar.transform, Vector2.zero);
            Stretch(area, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            var handle = Element("Handle", area.transform, Vector2.zero);
            Stretch(handle, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f));
            var handleImage = handle.AddComponent<Image>(); handleImage.sprite = resources.standard;
            var scrollbar = bar.AddComponent<Scrollbar>();
            scrollbar.handleRect = handle.GetComponent<RectTransform>();
            scrollbar.targetGraphic = handleImage;
            return scrollbar;
        }

        private static GameObject Element(string name, Transform parent, Vector2 size)
        {
            var o = new GameObject(name, typeof(RectTransform)) { layer = UiLayer };
            if (parent != null) o.transform.SetParent(parent, false);
            o.GetComponent<RectTransform>().sizeDelta = size;
            return o;
        }

        private static void Stretch(GameObject o, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
        {
            var rect = o.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.pivot = pivot;
            rect.anchoredPosition = Vector2.zero; rect.sizeDelta = Vector2.zero;
        }
    }
}
