// Stand-in for Jotunn's Main (Jotunn): the library's GUID, and the inactive root under which the
// stand-in keeps every prefab Jotunn creates, so nothing in them wakes until an instance is made.
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        private static GameObject _rootObject;
        private static GameObject _prefabContainer;

        internal static readonly BepInEx.Logging.ManualLogSource Logger = new BepInEx.Logging.ManualLogSource("Jotunn");

        internal static GameObject RootObject
        {
            get
            {
                if (_rootObject == null)
                {
                    _rootObject = new GameObject("_JotunnRoot");
                    Object.DontDestroyOnLoad(_rootObject);
                    _rootObject.AddComponent<JotunnRunner>();
                }
                return _rootObject;
            }
        }

        internal static Transform PrefabContainer
        {
            get
            {
                if (_prefabContainer == null)
                {
                    _prefabContainer = new GameObject("Prefabs");
                    _prefabContainer.SetActive(false);
                    _prefabContainer.transform.SetParent(RootObject.transform, false);
                }
                return _prefabContainer.transform;
            }
        }
    }

    // Each frame hands the custom prefabs and locations to a ZNetScene / ZoneSystem that came up
    // after they were registered, as Jotunn does when the game creates those.
    internal sealed class JotunnRunner : MonoBehaviour
    {
        private void Update()
        {
            Managers.PrefabManager.Instance.RegisterInScene();
            if (Managers.PieceManager.Instance.HasPending) Managers.PieceManager.Instance.FixReferences();
            Managers.ZoneManager.Instance.RegisterInZoneSystem();
        }
    }
}
