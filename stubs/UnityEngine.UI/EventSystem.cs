// Stand-in for Unity's event system (UnityEngine.EventSystems): UIBehaviour, the base of every UI
// component, and EventSystem, which tracks the selected object. Selecting another object deselects the
// previous one first (an input field that loses selection ends its edit), as in Unity.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private GameObject _selected;
        private bool _selecting;

        public GameObject currentSelectedGameObject => _selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            // A selection made while another one is being dispatched is ignored, as Unity guards it.
            if (_selecting || ReferenceEquals(_selected, selected)) return;
            _selecting = true;
            try
            {
                var previous = _selected;
                if (previous != null)
                    foreach (var selectable in previous.GetComponents<UnityEngine.UI.Selectable>()) selectable.Deselected();
                _selected = selected;
                if (selected != null)
                    foreach (var selectable in selected.GetComponents<UnityEngine.UI.Selectable>()) selectable.Selected();
            }
            finally { _selecting = false; }
        }

        private void OnEnable()
        {
            if (current == null) current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
