// Stand-in for Jotunn's PieceManager (Jotunn.Managers): registers custom pieces. A piece goes into
// the piece table it names ("Hammer" is the hammer item's table), so the player can build it, and its
// prefab into PrefabManager, so ZNetScene can spawn it. A table or requirement item not found yet is
// retried each frame until the game has it.
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PieceManager
    {
        private static PieceManager _instance;
        private readonly List<CustomPiece> _pieces = new List<CustomPiece>();
        private readonly List<CustomPiece> _withoutTable = new List<CustomPiece>();
        private readonly List<CustomPiece> _withoutItems = new List<CustomPiece>();

        public static PieceManager Instance => _instance ??= new PieceManager();

        internal IReadOnlyList<CustomPiece> Pieces => _pieces;

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || !customPiece.IsValid())
            {
                Main.Logger.LogError("Custom piece " + customPiece + " is not valid and was not added");
                return false;
            }
            string name = customPiece.PiecePrefab.name;
            if (_pieces.Exists(p => p.PiecePrefab != null && p.PiecePrefab.name == name))
            {
                Main.Logger.LogWarning("Custom piece " + name + " already exists and was not added again");
                return false;
            }
            if (string.IsNullOrEmpty(customPiece.PieceTable))
            {
                Main.Logger.LogError("Custom piece " + name + " has no piece table and was not added");
                return false;
            }
            _pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(new CustomPrefab(customPiece.PiecePrefab, customPiece.FixReference));
            if (!AddToTable(customPiece)) _withoutTable.Add(customPiece);
            if (!customPiece.ResolveRequirements(false)) _withoutItems.Add(customPiece);
            return true;
        }

        // The table by its name: a prefab with a PieceTable, or a tool item whose build pieces it is.
        internal PieceTable GetPieceTable(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (string candidate in new[] { name, "_" + name + "PieceTable" })
            {
                GameObject prefab = PrefabManager.Instance.GetPrefab(candidate);
                if (prefab == null) continue;
                PieceTable table = prefab.GetComponent<PieceTable>();
                if (table != null) return table;
                ItemDrop tool = prefab.GetComponent<ItemDrop>();
                if (tool != null && tool.m_itemData?.m_shared?.m_buildPieces != null) return tool.m_itemData.m_shared.m_buildPieces;
            }
            return null;
        }

        private bool AddToTable(CustomPiece piece)
        {
            PieceTable table = GetPieceTable(piece.PieceTable);
            if (table == null) return false;
            if (!table.m_pieces.Contains(piece.PiecePrefab)) table.m_pieces.Add(piece.PiecePrefab);
            return true;
        }

        // Called when the game's registries change (and each frame while something is missing).
        internal void FixReferences()
        {
            _withoutTable.RemoveAll(piece => piece.PiecePrefab == null || AddToTable(piece));
            _withoutItems.RemoveAll(piece => piece.PiecePrefab == null || piece.ResolveRequirements(false));
        }

        internal bool HasPending => _withoutTable.Count > 0 || _withoutItems.Count > 0;
    }
}
