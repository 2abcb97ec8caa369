// Stand-in for Jotunn's GUIManager (Jotunn.Managers): the custom GUI root, Valheim-styled UI factories
// (wood panel, text, button, input field, scroll style), fonts and colours, and the input block count.
// Everything is built as real GameObjects with RectTransforms and UI components. There is no game art,
// so the sprites are blank but named after what they stand for. No GUI exists on a headless run.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private const int UiLayer = 5;
        private static GUIManager _instance;
        private static GameObject _guiRoot, _customGuiBack;
        // Number of open BlockInput(true) requests; read by reflection (the plugin). The game's input
        // stand-ins do not read it: holding gameplay back is the plugin's own patches' work.
        private static int InputBlockRequests;

        public static GUIManager Instance => _instance ??= new GUIManager();

        // The canvas-sized parent for mod windows behind Valheim's own GUI; null on a headless run.
        public static GameObject CustomGUIBack
        {
            get
            {
                if (IsHeadless()) return null;
                if (_customGuiBack == null) BuildRoot();
                return _customGuiBack;
            }
        }

        public static bool IsHeadless() => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

        public static void BlockInput(bool state)
        {
            if (state) InputBlockRequests++;
            else if (InputBlockRequests > 0) InputBlockRequests--;
        }

        public Font AveriaSerif { get; } = new Font("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");
        public Color ValheimBeige { get; } = new Color(0.86f, 0.78f, 0.63f, 1f);
        public DefaultControls.Resources ValheimControlResources { get; } = new DefaultControls.Resources
        {
            standard = BlankSprite("button"),
            background = BlankSprite("text_field"),
            inputField = BlankSprite("text_field"),
            mask = BlankSprite("UIMask")
        };
        private readonly Sprite _woodpanel = BlankSprite("woodpanel_trophys");
        private readonly Sprite _scrollHandle = BlankSprite("scroll_handle");

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width, float height, bool draggable)
        {
            // Dragging needs a pointer, which the stand-in has not, so a draggable panel is built the same.
            var panel = Element("Woodpanel", parent, anchorMin, anchorMax, position, width, height);
            panel.AddComponent<Image>().sprite = _woodpanel;
            return panel;
        }

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            Font font, int fontSize, Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            var o = Element("Text", parent, anchorMin, anchorMax, position, width, height);
            var label = o.AddComponent<Text>();
            label.font = font; label.fontSize = fontSize; label.color = color;
            if (outline)
            {
                var effect = o.AddComponent<Outline>(); effect.effectColor = outlineColor; effect.effectDistance = new Vector2(1f, -1f);
            }
            if (addContentSizeFitter)
            {
                var fitter = o.AddComponent<ContentSizeFitter>();
                fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            label.text = text;
            return o;
        }

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width, float height)
        {
            var o = Element("Button", parent, anchorMin, anchorMax, position, width, height);
            var image = o.AddComponent<Image>(); image.sprite = ValheimControlResources.standard;
            var button = o.AddComponent<Button>(); button.image = image;
            var caption = Element("Text", o.transform, Vector2.zero, Vector2.one, Vector2.zero, 0f, 0f).AddComponent<Text>();
            caption.font = AveriaSerifBold; caption.fontSize = 20; caption.color = ValheimBeige;
            caption.alignment = TextAnchor.MiddleCenter; caption.raycastTarget = false; caption.text = text;
            return o;
        }

        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            InputField.ContentType contentType, string placeholderText, int fontSize, float width, float height)
        {
            var o = Element("InputField", parent, anchorMin, anchorMax, position, width, height);
            var image = o.AddComponent<Image>(); image.sprite = ValheimControlResources.inputField;
            var field = o.AddComponent<InputField>(); field.image = image; field.contentType = contentType;
            var placeholder = FieldText("Placeholder", o.transform, fontSize);
            placeholder.fontStyle = FontStyle.Italic; placeholder.color = new Color(0.6f, 0.6f, 0.6f, 1f); placeholder.text = placeholderText ?? "";
            var text = FieldText("Text", o.transform, fontSize);
            text.supportRichText = false;
            field.textComponent = text;
            field.placeholder = placeholder;
            return o;
        }

        public void ApplyScrollRectStyle(ScrollRect scrollRect)
        {
            if (scrollRect == null) return;
            var background = scrollRect.GetComponent<Image>();
            if (background != null) background.color = new Color(0f, 0f, 0f, 0.2f);
            foreach (var bar in new[] { scrollRect.horizontalScrollbar, scrollRect.verticalScrollbar })
            {
                if (bar == null) continue;
                var track = bar.GetComponent<Image>();
                if (track != null) { track.sprite = ValheimControlResources.background; track.color = new Color(0f, 0f, 0f, 0.56f); }
                if (bar.handleRect != null)
                {
                    var handle = bar.handleRect.GetComponent<Image>();
                    if (handle != null) { handle.sprite = _scrollHandle; handle.color = ValheimBeige; }
                }
            }
        }

        private Text FieldText(string name, Transform parent, int fontSize)
        {
            var o = Element(name, parent, Vector2.zero, Vector2.one, Vector2.zero, 0f, 0f);
            var rect = o.GetComponent<RectTransform>(); rect.offsetMin = new Vector2(10f, 6f); rect.offsetMax = new Vector2(-10f, -7f);
            var text = o.AddComponent<Text>();
            text.font = AveriaSerif; text.fontSize = fontSize; text.color = ValheimBeige; text.alignment = TextAnchor.MiddleLeft;
            return text;
        }

        private static GameObject Element(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var o = new GameObject(name, typeof(RectTransform)) { layer = UiLayer };
            if (parent != null) o.transform.SetParent(parent, false);
            var rect = o.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax;
            rect.anchoredPosition = position; rect.sizeDelta = new Vector2(width, height);
            return o;
        }

        // The GUI root is a screen-sized RectTransform (the canvas) with CustomGUIBack stretched over it,
        // and an EventSystem for selection, as the game's scene has one.
        private static void BuildRoot()
        {
            if (_guiRoot == null)
            {
                _guiRoot = new GameObject("GUI", typeof(RectTransform)) { layer = UiLayer };
                // Stretched over the screen, so its rect follows Screen.width and Screen.height.
                var rect = _guiRoot.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero;
            }
            _customGuiBack = Element("CustomGUIBack", _guiRoot.transform, Vector2.zero, Vector2.one, Vector2.zero, 0f, 0f);
            if (EventSystem.current == null)
            {
                var events = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
                // Normally set by the EventSystem's OnEnable; set here too in case it has not run.
                if (EventSystem.current == null) EventSystem.current = events;
            }
        }

        private static Sprite BlankSprite(string name)
        {
            var texture = new Texture2D(4, 4) { name = name };
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
