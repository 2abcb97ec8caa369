// Stand-in for Unity UI's ContentSizeFitter and Outline (UnityEngine.UI), used by GUIManager.CreateText:
// the fitter sizes its rect to the Text's preferred size whenever the text changes (Unity does this on
// its layout pass); the outline only keeps its colour and distance, as nothing is drawn.
namespace UnityEngine.UI
{
    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        internal void Fit(Text text)
        {
            var rect = text.rectTransform;
            if (rect == null) return;
            if (horizontalFit == FitMode.PreferredSize) rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, text.preferredWidth);
            if (verticalFit == FitMode.PreferredSize) rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
        }
    }

    public class Outline : EventSystems.UIBehaviour
    {
        public Color effectColor { get; set; } = Color.black;
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
