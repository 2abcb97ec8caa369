// Stand-in for Jotunn's PieceConfig and RequirementConfig (Jotunn.Configs): how a custom piece is
// named, where it is built (piece table, category, crafting station) and what it costs.
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public string PieceTable { get; set; } = "";
        public string Category { get; set; } = "";
        public string CraftingStation { get; set; } = "";
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];

        public void AddRequirement(RequirementConfig requirement)
        {
            if (requirement == null) return;
            var list = new List<RequirementConfig>(Requirements ?? new RequirementConfig[0]) { requirement };
            Requirements = list.ToArray();
        }
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; } = 1;
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        public RequirementConfig()
        {
        }

        public RequirementConfig(string item, int amount = 1, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }
}
