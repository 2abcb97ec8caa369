// Stand-in for Jotunn's CustomPrefab (Jotunn.Entities): a prefab a mod registers so the game's
// ZNetScene can spawn it.
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPrefab
    {
        public GameObject Prefab { get; }
        public bool FixReference { get; set; }

        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
            FixReference = fixReference;
        }

        public bool IsValid() => Prefab != null && !string.IsNullOrEmpty(Prefab.name);

        public override string ToString() => Prefab != null ? Prefab.name : "(no prefab)";
    }
}
