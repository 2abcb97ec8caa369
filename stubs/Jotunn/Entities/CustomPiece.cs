// Stand-in for Jotunn's CustomPiece (Jotunn.Entities): a buildable piece made by a mod. The prefab is
// created under Jotunn's inactive container with Jotunn's placeholder cube (mesh, renderer, box
// collider), a Piece and, if asked, a ZNetView; the PieceConfig is applied to the Piece, the crafting
// station and requirement items being resolved from the prefabs by name.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public bool FixReference { get; set; }

        private readonly string[] _requirementItems;

        public CustomPiece(string name, bool addZNetView, PieceConfig pieceConfig)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A custom piece needs a name", nameof(name));
            pieceConfig = pieceConfig ?? new PieceConfig();
            PiecePrefab = GameObject.CreatePrimitive(PrimitiveType.Cube);
            PiecePrefab.name = name;
            PiecePrefab.transform.SetParent(Main.PrefabContainer, false);
            Piece = PiecePrefab.AddComponent<Piece>();
            if (addZNetView)
            {
                PiecePrefab.AddComponent<ZNetView>();
            }
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;

            Piece.m_name = pieceConfig.Name ?? "";
            Piece.m_description = pieceConfig.Description ?? "";
            if (pieceConfig.Icon != null) Piece.m_icon = pieceConfig.Icon;
            if (!string.IsNullOrEmpty(pieceConfig.Category))
            {
                // Unlike Jotunn, which turns a category name that is not one of the game's into a
                // new custom build tab, this stub only logs a warning and leaves the Piece's
                // category as it was.
                if (Enum.TryParse(pieceConfig.Category, true, out Piece.PieceCategory category)) Piece.m_category = category;
                else Main.Logger.LogWarning("Piece " + name + ": unknown category " + pieceConfig.Category + ", using Misc");
            }
            if (!string.IsNullOrEmpty(pieceConfig.CraftingStation))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(pieceConfig.CraftingStation);
                Piece.m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null;
                if (Piece.m_craftingStation == null)
                    Main.Logger.LogWarning("Piece " + name + ": crafting station " + pieceConfig.CraftingStation + " not found");
            }
            var items = new List<string>();
            var resources = new List<Piece.Requirement>();
            foreach (RequirementConfig requirement in pieceConfig.Requirements ?? new RequirementConfig[0])
            {
                if (requirement == null || string.IsNullOrEmpty(requirement.Item)) continue;
                items.Add(requirement.Item);
                resources.Add(new Piece.Requirement
                {
                    m_amount = requirement.Amount,
                    m_amountPerLevel = requirement.AmountPerLevel,
                    m_recover = requirement.Recover
                });
            }
            Piece.m_resources = resources.ToArray();
            _requirementItems = items.ToArray();
            ResolveRequirements(true);
        }

        // Fills in the requirement items still missing (again when the game's ObjectDB has come up).
        internal bool ResolveRequirements(bool warn)
        {
            bool complete = true;
            Piece.Requirement[] resources = Piece.m_resources;
            for (int i = 0; i < resources.Length && i < _requirementItems.Length; i++)
            {
                if (resources[i] == null || resources[i].m_resItem != null) continue;
                GameObject item = PrefabManager.Instance.GetPrefab(_requirementItems[i]);
                resources[i].m_resItem = item != null ? item.GetComponent<ItemDrop>() : null;
                if (resources[i].m_resItem != null) continue;
                complete = false;
                if (warn) Main.Logger.LogWarning("Piece " + PiecePrefab.name + ": requirement item " + _requirementItems[i] + " not found");
            }
            return complete;
        }

        public bool IsValid() => PiecePrefab != null && Piece != null;

        public override string ToString() => PiecePrefab != null ? PiecePrefab.name : "(no prefab)";
    }
}
