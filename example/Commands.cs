// The example host's commands: what a player does and sees, through the game's own classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Namekeeper.Example
{
    internal static partial class Program
    {
        /// <summary>
        /// Greatest distance from the player, in world units, at which Hover and Use still pick a
        /// target. Nearest drops anything farther.
        /// </summary>
        private const float Reach = 3.5f;

        /// <summary>
        /// Throws when there is no local player, so any command that touches the player fails with
        /// this message. The command loop prints it after "host: ".
        /// </summary>
        private static Player Me => Player.m_localPlayer ?? throw new InvalidOperationException("no local player");

        /// <summary>
        /// System.Console is spelled out because the game's own Console class is also reachable
        /// here, as the console command in Run shows.
        /// </summary>
        private static void Say(string text) => System.Console.WriteLine(text);

        /// <summary>
        /// Invariant culture makes "2.5" parse the same under any system locale. Text that is not a
        /// number throws, and the command loop reports it.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the text unchanged while Localization.instance is null, so commands can still
        /// print before localization exists.
        /// </summary>
        private static string Text(string text) => Localization.instance != null ? Localization.instance.Localize(text) : text;

        /// <summary>
        /// Prints only x and z to one decimal and drops the height: a position (12.34, 40, -3.06)
        /// prints as "(12.3, -3.1)".
        /// </summary>
        private static string Where(Vector3 p) => "(" + p.x.ToString("0.0", CultureInfo.InvariantCulture) + ", " + p.z.ToString("0.0", CultureInfo.InvariantCulture) + ")";

        /// <summary>
        /// Unity appends "(Clone)" to instantiated objects. Removing it lets "Stone(Clone)" match
        /// the prefab name "Stone" typed in a command.
        /// </summary>
        private static string BaseName(GameObject o) => o.name.Replace("(Clone)", "").Trim();

        private static float Distance(Component c) => Vector3.Distance(c.transform.position, Me.transform.position);

        /// <summary>
        /// Skips destroyed components (Unity reports them as null), inactive objects and the
        /// player's own object. It returns the closest one within range, or null when none is left.
        /// The default range sets no limit.
        /// </summary>
        private static T Nearest<T>(IEnumerable<T> items, float within = float.MaxValue) where T : Component =>
            items.Where(c => c != null && c.gameObject.activeInHierarchy && c.gameObject != Me.gameObject && Distance(c) <= within).OrderBy(Distance).FirstOrDefault();

        /// <summary>
        /// FindObjectsOfType returns only active objects, and each GameObject has exactly one
        /// Transform, so every active object in the scene comes out once.
        /// </summary>
        private static IEnumerable<GameObject> WorldObjects() =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);

        /// <summary>
        /// "goto X Z" moves to coordinates. "goto NAME" moves to the nearest scene object of that
        /// name, or, failing that, to the nearest generated location whose prefab has that name.
        /// </summary>
        private static void Goto(string[] words, string rest)
        {
            Vector3 target;
            // Coordinates are taken only with exactly two words after the command and a numeric
            // first one. "goto 10 abc" then throws in Number, while "goto Stone Pile" falls
            // through to the name search with rest "Stone Pile".
            if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
                target = new Vector3(x, 0f, Number(words[2]));
            else
            {
                GameObject found = WorldObjects().Where(o => BaseName(o) == rest).OrderBy(o => Vector3.Distance(o.transform.position, Me.transform.position)).FirstOrDefault();
                if (found != null) target = found.transform.position + found.transform.forward * 2f; // in front, where a user stands
                else
                {
                    var places = ZoneSystem.instance.m_locationInstances.Values.Where(l => l.m_location.m_prefabName == rest).ToList();
                    if (places.Count == 0) { Say("host: no " + rest); return; }
                    // Lands 4 units toward negative z from the nearest matching location's centre.
                    target = places.OrderBy(l => Vector3.Distance(l.m_position, Me.transform.position)).First().m_position + new Vector3(0f, 0f, -4f);
                }
            }
            // Whatever height target had (zero for coordinates, the object's own height otherwise)
            // is replaced by the terrain height at that spot.
            Heightmap.GetHeight(target, out target.y);
            Me.transform.position = target;
            Say("at " + Where(target));
            // Two frames pass before the next command reads the world at the new spot.
            Wait(FrameSeconds * 2);
        }

        /// <summary>
        /// Lists active objects within radius that draw something, modify terrain or carry an
        /// EffectArea. Objects with game scripts print those scripts. Objects without any print as
        /// "part of" their parent when the parent has scripts, along with what they hold. All
        /// others are not printed.
        /// </summary>
        private static void Look(float radius)
        {
            foreach (GameObject o in WorldObjects().Where(o => o.activeInHierarchy
                && (o.GetComponentInChildren<Renderer>() != null || o.GetComponent<TerrainModifier>() != null || o.GetComponent<EffectArea>() != null)
                && Vector3.Distance(o.transform.position, Me.transform.position) <= radius))
            {
                var parts = GameParts(o);
                Transform owner = o.transform.parent;
                MeshFilter dome = o.GetComponent<ForceField>() != null ? o.GetComponent<MeshFilter>() : null;
                // The radius is the mesh's half-width times the object's world scale: extents.x
                // 0.5 at scale 20 prints "radius 10 m".
                if (dome != null && dome.sharedMesh != null) parts.Add("radius " + (dome.sharedMesh.bounds.extents.x * o.transform.lossyScale.x).ToString("0.#", CultureInfo.InvariantCulture) + " m");
                if (parts.Count > 0) Say(BaseName(o) + " " + Where(o.transform.position) + ": " + string.Join(", ", parts));
                else if (owner != null && GameParts(owner.gameObject).Count > 0)
                {
                    string held = Holds(o.transform);
                    Say(BaseName(o) + " " + Where(o.transform.position) + ": part of " + BaseName(owner.gameObject) + (held.Length > 0 ? "; " + held : ""));
                }
            }
        }

        /// <summary>
        /// Keeps the type names of scripts outside UnityEngine namespaces. Scripts declared with no
        /// namespace count too, and the null check keeps StartsWith from running on a missing
        /// namespace.
        /// </summary>
        private static List<string> GameParts(GameObject o) =>
            o.GetComponents<MonoBehaviour>().Where(c => c.GetType().Namespace == null || !c.GetType().Namespace.StartsWith("UnityEngine")).Select(c => c.GetType().Name).ToList();

        /// <summary>What a part (decor of a listed object) holds two levels down: behaviours, looping sounds and the copies of vanilla things.</summary>
        private static string Holds(Transform part)
        {
            // Looks only at active children and grandchildren of part. Each one yields "name Type"
            // per script, "name looping clip" per playing looped AudioSource, and its own name
            // when that starts with "Native".
            var held = part.GetComponentsInChildren<Transform>(false).Where(t => t != part && (t.parent == part || t.parent.parent == part)).SelectMany(t =>
                GameParts(t.gameObject).Select(p => t.name + " " + p)
                    .Concat(t.GetComponents<AudioSource>().Where(a => a.loop && a.isPlaying && a.clip != null).Select(a => t.name + " looping " + a.clip.name))
                    .Concat(t.name.StartsWith("Native") ? new[] { t.name } : new string[0]));
            // Equal entries merge with a count, in order of first appearance: three "Torch
            // Fireplace" entries give "Torch Fireplace (3)". An empty result gives an empty
            // string, which Look leaves out.
            return string.Join(", ", held.GroupBy(h => h).Select(g => g.Key + (g.Count() > 1 ? " (" + g.Count() + ")" : "")));
        }

        /// <summary>
        /// Places the prefab unrotated, 2 units ahead of the player on the ground. An unknown name
        /// throws before anything is placed.
        /// </summary>
        private static void Spawn(string name)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(name) ?? throw new InvalidOperationException("no prefab " + name);
            Vector3 spot = Me.transform.position + Me.transform.forward * 2f;
            Heightmap.GetHeight(spot, out spot.y);
            UnityEngine.Object.Instantiate(prefab, spot, Quaternion.identity);
            Say("spawned " + name + " at " + Where(spot));
            Wait(FrameSeconds);
        }

        /// <summary>
        /// Looks in ObjectDB first when it exists, then in VanillaWorld. A name found in neither
        /// throws.
        /// </summary>
        private static GameObject ItemPrefab(string name) =>
            (ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null) ?? VanillaWorld.GetPrefab(name)
            ?? throw new InvalidOperationException("no item " + name);

        private static void Give(string name, int count)
        {
            Me.GetInventory().AddItem(ItemPrefab(name), count);
            Wait(FrameSeconds);
        }

        /// <summary>
        /// Prints one line per stack; tooltip line breaks become " | " so the whole tooltip stays
        /// on that line.
        /// </summary>
        private static void Inventory()
        {
            foreach (ItemDrop.ItemData item in Me.GetInventory().GetAllItems())
            {
                NetStandIn.ItemTooltip(item, out string title, out string text);
                Say(title + " x" + item.m_stack + ": " + text.Replace("\n", " | "));
            }
        }

        /// <summary>
        /// Matches the drop prefab's name first, then the localized display name, so either name
        /// works. Nothing found throws.
        /// </summary>
        private static ItemDrop.ItemData Held(string name) =>
            Me.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name == name)
            ?? Me.GetInventory().GetAllItems().FirstOrDefault(i => Text(i.m_shared.m_name) == name)
            ?? throw new InvalidOperationException("not in the inventory: " + name);

        private static void Drop(string name)
        {
            ItemDrop.ItemData item = Held(name);
            // Drops the whole stack of the first matching item.
            ItemDrop dropped = Me.DropItem(item, item.m_stack);
            Say(dropped != null ? "dropped " + BaseName(dropped.gameObject) : "host: could not drop " + name);
            Wait(FrameSeconds);
        }

        private static void Hover()
        {
            // Nearest accepts only Components, so hoverables are gathered as MonoBehaviours within
            // Reach and cast back.
            Hoverable hoverable = Nearest(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is Hoverable), Reach) as Hoverable;
            Say(hoverable == null ? "nothing to hover" : Text(hoverable.GetHoverText()));
        }

        private static void Use()
        {
            MonoBehaviour target = Nearest(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(m => m is Interactable), Reach);
            if (target == null) { Say("nothing to use"); return; }
            Say("use " + BaseName(target.gameObject) + ": " + ((Interactable)target).Interact(Me, false, false));
            Wait(FrameSeconds);
        }

        /// <summary>
        /// One line per build piece: its localized name, and its prefab name in brackets. Then
        /// "(disabled)" when the piece is off, each requirement as item name and amount ("?" when
        /// the item is missing), and whether an icon is set.
        /// </summary>
        private static void Pieces()
        {
            foreach (Piece piece in Me.GetBuildPieces())
            {
                string needs = string.Join(", ", piece.m_resources.Select(r => (r.m_resItem != null ? r.m_resItem.gameObject.name : "?") + " " + r.m_amount));
                Say(Text(piece.m_name) + " [" + piece.gameObject.name + "]" + (piece.m_enabled ? "" : " (disabled)") + ": " + needs + (piece.m_icon != null ? "; icon" : "; no icon"));
            }
        }

        /// <summary>
        /// "build NAME" places the piece 4 units ahead at the player's height. "build NAME on
        /// TARGET" snaps it onto the nearest placed TARGET. The line is split at the first " on "
        /// only, and both parts are trimmed.
        /// </summary>
        private static void Build(string rest)
        {
            string[] words = rest.Split(" on ", 2, StringSplitOptions.TrimEntries);
            string name = words[0];
            Piece piece = Me.GetBuildPieces().FirstOrDefault(p => p.gameObject.name == name) ?? throw new InvalidOperationException("no piece " + name);
            Vector3 spot = words.Length == 2 ? Snapped(piece, words[1]) : Me.transform.position + Me.transform.forward * 4f;
            GameObject placed = Me.PlacePiece(piece, spot, Me.transform.rotation);
            // The height is printed only when it is not exactly zero.
            Say(placed != null ? "built " + name + " at " + Where(spot) + (spot.y != 0f ? " " + spot.y.ToString("0.0#", CultureInfo.InvariantCulture) + " m up" : "") : "host: " + name + " was not built");
            Wait(FrameSeconds);
        }

        /// <summary>Aims at the top of the nearest placed TARGET and snaps as the game's placement does: the new piece's
        /// snap point nearest to the aimed point goes onto the nearest snap point of the placed pieces.</summary>
        private static Vector3 Snapped(Piece piece, string target)
        {
            // No distance limit here: the nearest TARGET anywhere counts.
            Piece aimed = Nearest(Piece.s_allPieces.Where(p => BaseName(p.gameObject) == target)) ?? throw new InvalidOperationException("no " + target + " placed");
            Vector3 point = aimed.transform.position;
            // Aims at the highest top of the target's enabled solid colliders. A target with none
            // keeps its pivot height.
            point.y = aimed.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).Select(c => c.bounds.max.y).DefaultIfEmpty(point.y).Max();
            // Each snap point of the new piece is taken in the prefab's local space, turned by the
            // player's rotation and set at the aimed point. The one nearest that point wins, or
            // the point itself when the piece has no snap points.
            Vector3 own = SnapPoints(piece).Select(t => point + Me.transform.rotation * piece.transform.InverseTransformPoint(t.position))
                .OrderBy(p => Vector3.Distance(p, point)).DefaultIfEmpty(point).First();
            // The nearest snap point among all placed pieces, the aimed one included, becomes the
            // anchor. With none, own is kept and there is no shift.
            Vector3 onto = Piece.s_allPieces.SelectMany(SnapPoints).Select(t => t.position)
                .OrderBy(p => Vector3.Distance(p, own)).DefaultIfEmpty(own).First();
            // Shifts the aimed point by the gap between the two snap points: point (0, 3, 0), own
            // (1, 3, 0) and onto (1.5, 3, 0) give (0.5, 3, 0).
            return point + onto - own;
        }

        /// <summary>
        /// Inactive objects are searched too, but only those active themselves are kept. A snap
        /// point under an inactive parent still counts; one switched off itself does not.
        /// </summary>
        private static IEnumerable<Transform> SnapPoints(Piece piece) =>
            piece.GetComponentsInChildren<Transform>(true).Where(t => t.CompareTag("snappoint") && t.gameObject.activeSelf);

        /// <summary>
        /// Removes the nearest piece of that name within 30 units, then runs three frames.
        /// </summary>
        private static void Remove(string name)
        {
            Piece piece = Nearest(UnityEngine.Object.FindObjectsOfType<Piece>().Where(p => BaseName(p.gameObject) == name), 30f) ?? throw new InvalidOperationException("no " + name + " near");
            Say(Me.RemovePiece(piece) ? "removed " + name : "host: " + name + " was not removed");
            Wait(FrameSeconds * 3);
        }

        /// <summary>
        /// The shop window is looked up by name under Jotunn's custom GUI root. When it is missing
        /// or hidden this throws, so ui, click and type all fail with that message.
        /// </summary>
        private static GameObject Window()
        {
            Transform window = GUIManager.CustomGUIBack != null ? GUIManager.CustomGUIBack.transform.Find("SN_Namekeeper_NativeHUD") : null;
            return window != null && window.gameObject.activeInHierarchy ? window.gameObject : throw new InvalidOperationException("the shop window is not open");
        }

        private static void Ui()
        {
            foreach (string line in UiDriver.Describe(Window())) Say(line);
        }

        private static void Click(string caption)
        {
            Say(UiDriver.Click(Window(), caption) ? "clicked " + caption : "host: no button " + caption);
            Wait(FrameSeconds);
        }

        private static void TypeText(string field, string text)
        {
            // "filter", "name" and "description" pick the first, second and third active input
            // field in the window. Any other word gives -1, the indexing then throws, and the
            // command loop reports it.
            int index = Array.IndexOf(new[] { "filter", "name", "description" }, field);
            InputField input = Window().GetComponentsInChildren<InputField>(false)[index];
            // A typed backslash followed by n becomes a line break, so several lines fit in one
            // command.
            Say(UiDriver.Type(input, text.Replace("\\n", "\n")) ? "typed" : "host: the field took not all of it");
            Wait(FrameSeconds);
        }

        private static void Map()
        {
            // Pins that are not location pins are printed first. The location pins follow, by icon
            // name and position.
            foreach (Minimap.PinData pin in Minimap.instance.m_pins.Where(p => !Minimap.instance.m_locationPins.ContainsValue(p)))
                Say("pin " + Text(pin.m_name) + " " + pin.m_type + " at " + Where(pin.m_pos));
            foreach (var icon in Minimap.instance.m_locationPins)
                Say("location icon " + (icon.Value.m_icon != null ? icon.Value.m_icon.name : "none") + " at " + Where(icon.Key));
        }

        /// <summary>
        /// Damages the nearest character or building part of that name, or the local player for
        /// "Player". It prints health before the hit and one frame after.
        /// </summary>
        private static void Hit(string name, float damage)
        {
            var targets = UnityEngine.Object.FindObjectsOfType<Character>().Cast<Component>().Concat(UnityEngine.Object.FindObjectsOfType<WearNTear>());
            Component target = (name == "Player" ? Me : Nearest(targets.Where(c => BaseName(c.gameObject) == name))) ?? throw new InvalidOperationException("no " + name);
            Func<float> health = target is Character c ? c.GetHealth : ((WearNTear)target).GetHealth;
            float before = health();
            if (target is Character character) character.Damage(new HitData(damage));
            else ((WearNTear)target).Damage(new HitData(damage));
            Wait(FrameSeconds);
            // Component uses Unity's equality, so a target destroyed by the hit counts as null and
            // prints 0.
            Say(name + " health " + before + " -> " + (target != null ? health() : 0f));
        }

        /// <summary>Holds Use, Attack, a key, the mouse button and the scroll wheel, reads them as gameplay does in the
        /// current frame (before the next one runs, so a read right after a window closes falls in that frame), then
        /// keeps them held for one frame of gameplay.</summary>
        private static void InputReads()
        {
            EngineInput.SetKey(KeyCode.E, true);
            EngineInput.SetKey(KeyCode.Mouse0, true);
            EngineInput.SetScroll(1f);
            // Whether the camera takes the mouse: its capture update run from a free cursor, which is then put back.
            CursorLockMode lockState = Cursor.lockState;
            bool visible = Cursor.visible;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GameCamera.instance.UpdateMouseCapture();
            bool captures = Cursor.lockState == CursorLockMode.Locked;
            // Restoring the cursor keeps this probe from changing what the reads below and later
            // commands see.
            Cursor.lockState = lockState;
            Cursor.visible = visible;
            Say("Use " + ZInput.GetButton("Use") + ", Attack " + ZInput.GetButton("Attack") + ", key E " + ZInput.GetKey(KeyCode.E)
                + ", mouse 0 " + ZInput.GetMouseButton(0) + ", scroll " + ZInput.GetMouseScrollWheel()
                + ", Player.TakeInput " + Me.TakeInput() + ", PlayerController.TakeInput " + Me.GetComponent<PlayerController>().TakeInput()
                + ", camera captures mouse " + captures + ", cursor " + Cursor.lockState + (Cursor.visible ? " visible" : " hidden"));
            // One frame runs with everything held. Then all is released and one more frame runs,
            // so gameplay sees the release.
            Wait(FrameSeconds);
            EngineInput.SetKey(KeyCode.E, false);
            EngineInput.SetKey(KeyCode.Mouse0, false);
            EngineInput.SetScroll(0f);
            Wait(FrameSeconds);
        }
    }
}
