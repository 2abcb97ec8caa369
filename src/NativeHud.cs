/*
 * Builds and drives a two-panel shop window inside Jotunn's custom GUI canvas. The left panel
 * lists eligible inventory items with a search filter and the coin count. The right panel edits
 * the selected item's name and description, shows a preview and total cost, and holds a confirm
 * button. Every action and all shop state belong to the owner NamekeeperGui: this class forwards
 * clicks and edits to it and reads it back on each Refresh. Bilingual captions are replayed from
 * stored closures when L.Ru changes. Reflow sizes the panel from its parent and positions every
 * control by absolute top-left offsets.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelnoVan.ValheimNamekeeper;

// The service is rendered with Valheim's own woodpanel, fonts, buttons and
// ScrollRect style through Jotunn. EN/RU captions are re-applied only when the
// language actually changes.
internal sealed class NativeHud : IDisposable
{
    /// <summary>
    /// Used as anchor and pivot, so Place offsets run right and downward from a control's top-left
    /// corner.
    /// </summary>
    private static readonly Vector2 TopLeft = new Vector2(0f, 1f);
    private static readonly Color Gold = new Color(1f, 0.78f, 0.36f);

    private readonly NamekeeperGui _owner;
    /// <summary>
    /// Each closure rewrites one caption through L.T. Row buttons are built with translate false,
    /// so rebuilding the inventory list never adds entries here.
    /// </summary>
    private readonly List<System.Action> _translations = new List<System.Action>();
    private GameObject _root;
    private GameObject _left;
    private GameObject _right;
    private GameObject _form;
    private GameObject _emptyEditor;
    private RectTransform _rootRect;
    private Text _title, _subtitle, _coins, _itemName, _quality, _nameCount, _descriptionCount,
        _previewName, _previewDescription, _total, _notice, _emptyList, _listHeading, _listHint;
    private Image _selectedIcon;
    private InputField _filter, _name, _description;
    private Button _language, _close, _resetName, _resetDescription, _confirm;
    private ScrollRect _inventoryScroll, _editorScroll;
    /// <summary>
    /// Language last applied to the captions; Refresh compares it with L.Ru to detect a switch.
    /// </summary>
    private bool _russian;
    /// <summary>
    /// Last applied layout size. Both start at zero, so the first Reflow passes the unchanged-size
    /// check whenever the layout is nonzero.
    /// </summary>
    private float _width;
    private float _height;

    /// <summary>
    /// Unity's overloaded null check makes this false once the root panel has been destroyed, not
    /// only before it is built.
    /// </summary>
    internal bool IsAlive => _root != null;

    internal NativeHud(NamekeeperGui owner)
    {
        _owner = owner;
        // If Build throws partway, for example from MakeScroll, the half-built panel is destroyed
        // and the exception rethrown, so no orphan panel stays under the canvas.
        try { Build(); }
        catch { if (_root != null) UnityEngine.Object.Destroy(_root); throw; }
    }

    private void Build()
    {
        // Jotunn's GUI manager and its custom canvas must exist before any control can be created.
        if (GUIManager.Instance == null || GUIManager.CustomGUIBack == null)
            throw new InvalidOperationException("Jotunn custom GUI is not ready");

        // The 940×760 size and the 24px inset are only initial values; Reflow overwrites size,
        // scale and position from the measured canvas.
        _root = GUIManager.Instance.CreateWoodpanel(
            GUIManager.CustomGUIBack.transform, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(24f, 0f), 940f, 760f, false);
        _root.name = "SN_Namekeeper_NativeHUD";
        _rootRect = _root.GetComponent<RectTransform>();
        // With a left-middle pivot, the localScale set in Reflow shrinks or grows the panel away
        // from its left edge and about its vertical centre.
        _rootRect.pivot = new Vector2(0f, 0.5f);
        // The panel stays hidden until Show is called.
        _root.SetActive(false);
        _title = Label(_root.transform, "NAMEKEEPER'S SHOP", "ЛАВКА ИМЁН", 28, Gold);
        _title.font = GUIManager.Instance.AveriaSerifBold;
        _subtitle = Label(_root.transform, "Give your equipment a name and a story.", "Подари своей вещи имя и историю.", 17);
        _language = MakeButton(_root.transform, "EN / RU", "EN / RU", _owner.SwitchLanguage);
        _close = MakeButton(_root.transform, "×", "×", _owner.Close);

        _left = Box(_root.transform, "Equipment");
        _right = Box(_root.transform, "Personalization");
        _listHeading = Label(_left.transform, "YOUR EQUIPMENT", "ВАШИ ПРЕДМЕТЫ", 20, Gold);
        _filter = MakeInput(_left.transform, false);
        _filter.characterLimit = 100;
        var searchHint = _filter.placeholder as Text;
        // A translation closure is registered only when the placeholder really is a Text
        // component.
        if (searchHint != null) _translations.Add(() => searchHint.text = L.T("Search items...", "Поиск предметов..."));
        // Every keystroke in the search box goes to the owner. Show clears the box with
        // SetTextWithoutNotify, which does not reach this listener.
        _filter.onValueChanged.AddListener(_owner.SetFilter);
        _listHint = Label(_left.transform, "Single items only · maximum stack 1", "Только отдельные вещи · макс. стак 1", 14);
        _inventoryScroll = MakeScroll(_left.transform);
        _emptyList = Label(_inventoryScroll.content, "No matching items", "Подходящих предметов нет", 17);
        _coins = DynamicLabel(_left.transform, 19, Gold);

        _editorScroll = MakeScroll(_right.transform);
        // One container holds all editor controls, so a single SetActive switches between the form
        // and the empty-state message. Layer 5 is Unity's UI layer.
        _form = new GameObject("EditorForm", typeof(RectTransform));
        _form.layer = 5;
        _form.transform.SetParent(_editorScroll.content, false);
        _emptyEditor = Label(_editorScroll.content, "Choose an item on the left.\n\nYour item stays in your inventory while I work.",
            "Выбери вещь слева.\n\nВо время работы она остаётся в твоём инвентаре.", 21).gameObject;
        _selectedIcon = MakeImage(_form.transform, "SelectedIcon");
        _itemName = DynamicLabel(_form.transform, 22, Gold);
        _quality = DynamicLabel(_form.transform, 16);
        Place(Label(_form.transform, "NAME", "ИМЯ", 18, Gold), 0, 88, 300, 26);
        _name = MakeInput(_form.transform, false);
        _name.onValueChanged.AddListener(_owner.SetName);
        _name.onEndEdit.AddListener(_ => _owner.FinishNameEdit());
        _nameCount = DynamicLabel(_form.transform, 14);
        // The reset buttons and the confirm button start blank. RefreshEditor writes their
        // captions from the owner's reset flags and submit state.
        _resetName = MakeButton(_form.transform, "", "", _owner.ToggleNameReset);
        Place(Label(_form.transform, "DESCRIPTION", "ОПИСАНИЕ", 18, Gold), 0, 226, 300, 26);
        _description = MakeInput(_form.transform, true);
        _description.onValueChanged.AddListener(_owner.SetDescription);
        _description.onEndEdit.AddListener(_ => _owner.FinishDescriptionEdit());
        _descriptionCount = DynamicLabel(_form.transform, 14);
        _resetDescription = MakeButton(_form.transform, "", "", _owner.ToggleDescriptionReset);
        Place(Label(_form.transform, "PREVIEW", "ПРЕДПРОСМОТР", 18, Gold), 0, 464, 300, 26);
        _previewName = DynamicLabel(_form.transform, 21, Gold);
        _previewDescription = DynamicLabel(_form.transform, 17);

        _total = DynamicLabel(_right.transform, 21, Gold);
        _notice = DynamicLabel(_right.transform, 15, Gold);
        _confirm = MakeButton(_right.transform, "", "", _owner.Commit);
        RefreshLanguage();
        Reflow();
    }

    internal void Show()
    {
        // Moving the panel to the last sibling draws it above the other children of the canvas.
        _root.SetActive(true);
        _root.transform.SetAsLastSibling();
        // A normalized position of 1 scrolls both lists to the top on every opening.
        _inventoryScroll.verticalNormalizedPosition = 1f;
        _editorScroll.verticalNormalizedPosition = 1f;
        _filter.SetTextWithoutNotify("");
        Refresh();
    }

    internal void Hide()
    {
        if (_root == null) return;
        // If keyboard focus is on a control inside this panel, the selection is dropped and the
        // three input fields are deactivated before the panel is hidden.
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected != null && selected.transform.IsChildOf(_root.transform)) EventSystem.current.SetSelectedGameObject(null);
        _name.DeactivateInputField();
        _description.DeactivateInputField();
        _filter.DeactivateInputField();
        _root.SetActive(false);
    }

    internal void FocusName()
    {
        // Scrolls the editor to the top first, because the name field sits near the top of the
        // form (y 118).
        _editorScroll.verticalNormalizedPosition = 1f;
        if (_name != null)
        {
            _name.Select();
            _name.ActivateInputField();
        }
    }

    internal void RefreshLanguage()
    {
        // The language is recorded before the closures replay, so the Refresh at the end sees no
        // mismatch and does not call back here. The order also matters for the reset and confirm
        // buttons: their closures write an empty caption, and the following Refresh restores the
        // real text.
        _russian = L.Ru;
        foreach (var set in _translations) set();
        Refresh();
    }

    internal void Refresh()
    {
        if (!IsAlive) return;
        // A language switch is detected lazily. RefreshLanguage ends with its own Refresh, so this
        // call returns instead of repeating the work.
        if (_russian != L.Ru) { RefreshLanguage(); return; }
        Reflow();
        RefreshInventory();
        RefreshEditor();
    }

    // One row button per eligible item; rows are rebuilt only when the list of
    // matching items changes.
    private readonly List<Row> _rows = new List<Row>();

    private void RefreshInventory()
    {
        var items = _owner.EligibleItems();
        // Rows are reused only when the owner returns the same item objects, by reference, in the
        // same order. Any change in count, order or identity rebuilds every row.
        bool same = items.Count == _rows.Count;
        if (same) for (int i = 0; i < items.Count; i++) if (!ReferenceEquals(items[i], _rows[i].Item)) { same = false; break; }
        if (!same)
        {
            // Destroy takes effect only at the end of the frame, so old rows are deactivated first
            // to keep them from showing beside the new ones.
            foreach (var row in _rows) { row.Button.gameObject.SetActive(false); UnityEngine.Object.Destroy(row.Button.gameObject); }
            _rows.Clear();
            foreach (var item in items)
            {
                // Since C# 5 each foreach iteration has its own variable, so every row's click
                // selects the item it was built for.
                var button = MakeButton(_inventoryScroll.content, "", "", () => _owner.Select(item), false);
                var text = button.GetComponentInChildren<Text>(true);
                text.alignment = TextAnchor.MiddleLeft;
                text.fontSize = 16;
                // The caption leaves 52px on the left for the icon, which sits at x 6 and is 36px
                // wide.
                Stretch(text.rectTransform, new Vector2(52, 2), new Vector2(-6, -2));
                var icon = MakeImage(button.transform, "Icon");
                Place(icon, 6, 5, 36, 36);
                // The button's untouched ColorBlock is kept so each refresh starts again from the
                // original colours.
                _rows.Add(new Row { Item = item, Button = button, Caption = text, Icon = icon, Colors = button.colors });
            }
        }
        // Rows fill the viewport width minus 22px, but never go below 180px.
        float width = Mathf.Max(180f, _inventoryScroll.viewport.rect.width - 22f);
        for (int i = 0; i < _rows.Count; i++)
        {
            var row = _rows[i];
            // Rows sit on a 50px pitch and are 46px tall, leaving a 4px gap. For example, row 3
            // starts at y 150.
            Place(row.Button, 0, i * 50, width, 46);
            row.Caption.text = ItemText.GetName(row.Item);
            SetIcon(row.Icon, row.Item);
            var colors = row.Colors;
            // ColorBlock is a struct, so only this copy is tinted. Unselected rows are assigned
            // the original colours, which clears an earlier highlight.
            if (row.Item == _owner.SelectedItem) colors.normalColor = new Color(1f, 0.72f, 0.32f);
            row.Button.colors = colors;
        }
        _emptyList.gameObject.SetActive(items.Count == 0);
        Place(_emptyList, 2, 8, width, 70);
        // Content height is 50px per row with a floor of 80. With no rows it is 80, which fits the
        // empty-list message at y 8 with height 70; with 5 rows it is 250.
        _inventoryScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(80, _rows.Count * 50));
        _coins.text = L.T("Your coins: ", "Ваши монеты: ") + _owner.Coins;
    }

    internal void RefreshEditor()
    {
        if (!IsAlive) return;
        var item = _owner.SelectedItem;
        _form.SetActive(item != null);
        _emptyEditor.SetActive(item == null);
        // The preview text width follows the viewport minus 22px, with a floor of 200.
        float editorWidth = Mathf.Max(200f, _editorScroll.viewport.rect.width - 22f);
        if (item != null)
        {
            _itemName.text = ItemText.GetName(item);
            _quality.text = L.T("Quality: ", "Качество: ") + item.m_quality;
            SetIcon(_selectedIcon, item);
            // When a reset is pending, the field shows the item's original text, greyed and
            // read-only. Otherwise it shows the owner's draft.
            SetField(_name, _owner.ResetName ? L.OriginalName(item) : _owner.NameDraft, _owner.ResetName);
            SetField(_description, _owner.ResetDescription ? L.OriginalDescription(item) : _owner.DescriptionDraft, _owner.ResetDescription);
            Caption(_resetName, _owner.ResetName
                ? L.T("Cancel name reset", "Отменить сброс имени")
                : L.T("Restore original name", "Вернуть оригинальное имя") + " · " + NamekeeperPlugin.NameFee.Value);
            Caption(_resetDescription, _owner.ResetDescription
                ? L.T("Cancel description reset", "Отменить сброс описания")
                : L.T("Restore original description", "Вернуть оригинальное описание") + " · " + NamekeeperPlugin.DescriptionFee.Value);
            _nameCount.text = _owner.ResetName
                ? L.T("Original name will be restored", "Будет возвращено оригинальное имя")
                : _owner.NameDraft.Trim().Length + " / " + NamekeeperPlugin.NameLimit.Value + " · " +
                  NamekeeperPlugin.NameFee.Value + L.T(" coins", " монет");
            _descriptionCount.text = _owner.ResetDescription
                ? L.T("Original description will be restored", "Будет возвращено оригинальное описание")
                : _owner.DescriptionDraft.Length + " / " + NamekeeperPlugin.DescriptionLimit.Value + " · " +
                  NamekeeperPlugin.DescriptionFee.Value + L.T(" coins", " монет");
            _previewName.text = _owner.ResetName ? L.OriginalName(item) : _owner.NameDraft.Trim();
            // The width is set before reading preferredHeight so the measured height reflects
            // wrapped lines. The height then has a floor of 38.
            _previewName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, editorWidth);
            float previewNameHeight = Mathf.Max(38f, _previewName.preferredHeight + 4f);
            Place(_previewName, 0, 496, editorWidth, previewNameHeight);
            // Rich text is interpreted only when showing the original description; drafts are
            // shown as literal characters.
            _previewDescription.supportRichText = _owner.ResetDescription;
            _previewDescription.text = _owner.ResetDescription ? L.OriginalDescription(item) : _owner.DescriptionDraft;
            _previewDescription.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, editorWidth);
            float previewDescriptionHeight = Mathf.Max(90f, _previewDescription.preferredHeight + 8f);
            // The description starts 10px below the preview name, at 496 plus the name height plus
            // 10.
            Place(_previewDescription, 0, 506 + previewNameHeight, editorWidth, previewDescriptionHeight);
            // The description ends at 506 + name height + description height, and 16px of margin
            // follows. With the minimum heights of 38 and 90, the content is 650px tall.
            _editorScroll.content.SetSizeWithCurrentAnchors(
                RectTransform.Axis.Vertical, 522f + previewNameHeight + previewDescriptionHeight);
        }
        else _editorScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 180f);
        _total.text = L.T("Total: ", "Итого: ") + _owner.TotalCost + L.T(" coins", " монет");
        // The total turns red when the owner's coins are below the total cost.
        _total.color = _owner.Coins < _owner.TotalCost ? new Color(1f, 0.40f, 0.30f) : Gold;
        _notice.text = _owner.Notice;
        // The button is enabled only when the owner reports CanSubmit. Otherwise its caption
        // explains why: no selection, or nothing changed.
        Caption(_confirm, _owner.CanSubmit
            ? L.T("CONFIRM AND PAY", "ПОДТВЕРДИТЬ И ОПЛАТИТЬ")
            : item == null ? L.T("SELECT AN ITEM", "ВЫБЕРИТЕ ПРЕДМЕТ") : L.T("NO CHANGES", "НЕТ ИЗМЕНЕНИЙ"));
        _confirm.interactable = _owner.CanSubmit;
    }

    // Measure the containing canvas; fall back to the screen size while the
    // parent has no real layout yet.
    private void Reflow()
    {
        var ancestor = _rootRect.parent as RectTransform;
        // A parent rect 1px wide or smaller counts as not laid out yet, and the screen dimensions
        // are used instead.
        float surfaceWidth = ancestor != null && ancestor.rect.width > 1f ? ancestor.rect.width : Screen.width;
        float surfaceHeight = ancestor != null && ancestor.rect.height > 1f ? ancestor.rect.height : Screen.height;
        var layout = new HudLayout(surfaceWidth, surfaceHeight);
        // Positions are recomputed only when the layout's width, height or scale differs from the
        // last applied values.
        if (Mathf.Approximately(layout.Width, _width) && Mathf.Approximately(layout.Height, _height) &&
            Mathf.Approximately(_rootRect.localScale.x, layout.Scale)) return;
        _width = layout.Width;
        _height = layout.Height;
        _rootRect.sizeDelta = new Vector2(_width, _height);
        _rootRect.localScale = Vector3.one * layout.Scale;
        _rootRect.anchoredPosition = new Vector2(layout.LeftInset, 0f);
        // The list takes 31% of the width, clamped to 240–292. For a width of 940 it is 291.4,
        // which leaves 940 − 291.4 − 64 = 584.6 for the editor box.
        float listWidth = Mathf.Clamp(_width * 0.31f, 240f, 292f);
        float editorWidth = _width - listWidth - 64f;
        // Both boxes start at y 110, so their height of height − 132 leaves a 22px margin at the
        // bottom.
        float bodyH = _height - 132f;
        Place(_title, 24, 16, _width - 220f, 46);
        Place(_subtitle, 24, 66, _width - 48f, 36);
        Place(_language, _width - 184, 24, 100, 32);
        Place(_close, _width - 70, 24, 42, 32);
        Place(_left.GetComponent<RectTransform>(), 24, 110, listWidth, bodyH);
        // The right box starts at 40 + list width, which leaves 16px after the left box ends at 24
        // + list width.
        Place(_right.GetComponent<RectTransform>(), 40 + listWidth, 110, editorWidth, bodyH);
        Place(_filter, 12, 44, listWidth - 24, 36);
        Place(_listHeading, 12, 12, listWidth - 24, 26);
        Place(_listHint, 12, 86, listWidth - 24, 36);
        // The inventory list runs from y 130 down to 64px above the box bottom. That space holds
        // the coin label, 16px up and 32px tall.
        Place(_inventoryScroll, 12, 130, listWidth - 24, bodyH - 194f);
        Bottom(_coins.rectTransform, 12, 16, listWidth - 24, 32);
        // The editor scroll stops 146px above the box bottom. Below it, from the bottom up, are
        // the confirm button (10–50), the notice (56–104) and the total (108–138).
        Place(_editorScroll, 12, 12, editorWidth - 24, bodyH - 158f);
        Bottom(_total.rectTransform, 12, 108, editorWidth - 24, 30);
        Bottom(_notice.rectTransform, 12, 56, editorWidth - 24, 48);
        Bottom(_confirm.GetComponent<RectTransform>(), 12, 10, editorWidth - 24, 40);
        float contentWidth = editorWidth - 64;
        // The form has a fixed height of 680. The scroll content height is set separately in
        // RefreshEditor from the measured preview text.
        Place(_form.GetComponent<RectTransform>(), 0, 0, contentWidth, 680);
        Place(_emptyEditor.GetComponent<RectTransform>(), 2, 16, contentWidth, 160);
        Place(_selectedIcon, 0, 0, 48, 48);
        Place(_itemName, 60, 0, contentWidth - 60, 50);
        Place(_quality, 60, 54, contentWidth - 60, 24);
        Place(_name, 0, 118, contentWidth, 36);
        Place(_nameCount, 0, 158, contentWidth, 20);
        Place(_resetName, 0, 184, contentWidth, 32);
        Place(_description, 0, 256, contentWidth, 126);
        Place(_descriptionCount, 0, 386, contentWidth, 20);
        Place(_resetDescription, 0, 412, contentWidth, 32);
        // This is only a default position. RefreshEditor re-places the preview name with the
        // height it measures.
        Place(_previewName, 0, 496, contentWidth, 38);
    }

    /// <summary>
    /// A Label is a DynamicLabel plus a translation closure. The closure checks for null because a
    /// destroyed Text compares equal to null in Unity.
    /// </summary>
    private Text Label(Transform parent, string en, string ru, int size, Color? color = null)
    {
        var text = DynamicLabel(parent, size, color);
        _translations.Add(() => { if (text != null) text.text = L.T(en, ru); });
        text.text = L.T(en, ru);
        return text;
    }

    /// <summary>
    /// These labels are not translated. Raycasts are off so they never block clicks on controls
    /// beneath them. Rich text is off so item names show literally. Text wraps across and is cut
    /// off when it runs out of height.
    /// </summary>
    private static Text DynamicLabel(Transform parent, int size, Color? color = null)
    {
        var text = GUIManager.Instance.CreateText("", parent, TopLeft, TopLeft, Vector2.zero,
            GUIManager.Instance.AveriaSerif, size, color ?? GUIManager.Instance.ValheimBeige, false, Color.black, 100f, 30f, false).GetComponent<Text>();
        text.raycastTarget = false; text.supportRichText = false; text.alignment = TextAnchor.UpperLeft;
        text.horizontalOverflow = HorizontalWrapMode.Wrap; text.verticalOverflow = VerticalWrapMode.Truncate;
        return text;
    }

    private Button MakeButton(Transform parent, string en, string ru, System.Action click, bool translate = true)
    {
        var button = GUIManager.Instance.CreateButton(L.T(en, ru), parent, TopLeft, TopLeft, Vector2.zero, 180f, 34f).GetComponent<Button>();
        // The click is wrapped in a lambda. With translate false (used by inventory rows) no
        // closure is stored, so rebuilt rows do not accumulate in the translation list.
        button.onClick.AddListener(() => click());
        var caption = button.GetComponentInChildren<Text>(true); caption.fontSize = 16; caption.supportRichText = false;
        if (translate) _translations.Add(() => { if (button != null) Caption(button, L.T(en, ru)); });
        return button;
    }

    private static InputField MakeInput(Transform parent, bool multiline)
    {
        var input = GUIManager.Instance.CreateInputField(parent, TopLeft, TopLeft, Vector2.zero,
            InputField.ContentType.Standard, "", 17, 250, multiline ? 126f : 36f).GetComponent<InputField>();
        input.characterLimit = 0; // 0 = unlimited
        input.lineType = multiline ? InputField.LineType.MultiLineNewline : InputField.LineType.SingleLine;
        // Rich text is disabled in the editable text as well, so typed markup stays literal. The
        // text is inset 10px sideways and 6px vertically.
        input.textComponent.supportRichText = false; input.textComponent.alignment = multiline ? TextAnchor.UpperLeft : TextAnchor.MiddleLeft;
        Stretch(input.textComponent.rectTransform, new Vector2(10, 6), new Vector2(-10, -6));
        return input;
    }

    private static ScrollRect MakeScroll(Transform parent)
    {
        var root = DefaultControls.CreateScrollView(GUIManager.Instance.ValheimControlResources);
        root.transform.SetParent(parent, false);
        var scroll = root.GetComponent<ScrollRect>();
        // Throws if Unity's default scroll view lacks its content or viewport. The constructor's
        // catch then destroys the partial panel.
        if (scroll == null || scroll.content == null || scroll.viewport == null)
            throw new InvalidOperationException("Native scroll view hierarchy is unavailable");
        GUIManager.Instance.ApplyScrollRectStyle(scroll);
        // The horizontal scrollbar is hidden and unlinked, so the ScrollRect no longer drives it.
        if (scroll.horizontalScrollbar != null) { scroll.horizontalScrollbar.gameObject.SetActive(false); scroll.horizontalScrollbar = null; }
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        if (scroll.verticalScrollbar != null)
        {
            var track = scroll.verticalScrollbar.GetComponent<RectTransform>();
            // The vertical track is pinned to the right edge, spans the full height, and is 12px
            // wide.
            track.anchorMin = new Vector2(1f, 0f); track.anchorMax = Vector2.one; track.pivot = new Vector2(1f, 0.5f);
            track.anchoredPosition = Vector2.zero; track.sizeDelta = new Vector2(12f, 0f);
        }
        scroll.viewport.anchorMin = Vector2.zero; scroll.viewport.anchorMax = Vector2.one;
        // The viewport fills the scroll view except for 16px on the right, where the scrollbar
        // sits.
        scroll.viewport.offsetMin = Vector2.zero; scroll.viewport.offsetMax = new Vector2(-16f, 0f);
        scroll.horizontal = false; scroll.vertical = true; scroll.movementType = ScrollRect.MovementType.Clamped; scroll.scrollSensitivity = 28f;
        var content = scroll.content;
        content.anchorMin = TopLeft; content.anchorMax = new Vector2(1, 1); content.pivot = TopLeft;
        // Content is 20px narrower than the viewport. The 680 height is provisional and is
        // replaced by the refresh methods.
        content.anchoredPosition = Vector2.zero; content.sizeDelta = new Vector2(-20, 680);
        return scroll;
    }

    private static GameObject Box(Transform parent, string name)
    {
        var o = new GameObject(name, typeof(RectTransform), typeof(Image)); o.layer = 5; o.transform.SetParent(parent, false);
        o.GetComponent<Image>().color = new Color(0.045f, 0.035f, 0.025f, 0.86f);
        return o;
    }

    private static Image MakeImage(Transform parent, string name)
    {
        var o = new GameObject(name, typeof(RectTransform), typeof(Image)); o.layer = 5; o.transform.SetParent(parent, false);
        var image = o.GetComponent<Image>(); image.raycastTarget = false; image.preserveAspect = true; return image;
    }

    private static void SetIcon(Image image, ItemDrop.ItemData item)
    {
        var icons = item?.m_shared?.m_icons;
        // The item variant is clamped to the available icons; for example, variant 5 with 3 icons
        // uses index 2. With no icons the sprite is null and the Image is disabled.
        image.sprite = icons != null && icons.Length > 0 ? icons[Mathf.Clamp(item.m_variant, 0, icons.Length - 1)] : null;
        image.enabled = image.sprite != null;
    }

    private static void SetField(InputField input, string value, bool reset)
    {
        // The text is written only when it differs, and without notification, so a refresh does
        // not feed the value back into the owner's SetName or SetDescription.
        if (input.text != value) input.SetTextWithoutNotify(value);
        input.readOnly = reset;
        input.image.color = reset ? new Color(.65f, .65f, .65f) : Color.white;
    }

    private static void Caption(Button button, string value) => button.GetComponentInChildren<Text>(true).text = value;

    private static void Stretch(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
    {
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = offsetMin; rect.offsetMax = offsetMax;
    }

    private static void Place(Component component, float x, float y, float width, float height)
        => Place(component.GetComponent<RectTransform>(), x, y, width, height);

    private static void Place(RectTransform rect, float x, float y, float width, float height)
    {
        // Offsets are measured downward from the parent's top-left corner, so y is negated for
        // Unity's upward axis.
        rect.anchorMin = rect.anchorMax = TopLeft; rect.pivot = TopLeft; rect.anchoredPosition = new Vector2(x, -y); rect.sizeDelta = new Vector2(width, height);
    }

    private static void Bottom(RectTransform rect, float x, float y, float width, float height)
    {
        // Bottom-left origin: y counts upward from the parent's bottom edge.
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero; rect.anchoredPosition = new Vector2(x, y); rect.sizeDelta = new Vector2(width, height);
    }

    public void Dispose()
    {
        // Destroying the root removes every child control. The lists are then cleared so their
        // closures and cached rows are released.
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _rows.Clear();
        _translations.Clear();
    }

    /// <summary>
    /// Cached per-row references: the item the row shows, its button, caption and icon, and the
    /// button's original colours.
    /// </summary>
    private sealed class Row
    {
        internal ItemDrop.ItemData Item;
        internal Button Button;
        internal Text Caption;
        internal Image Icon;
        internal ColorBlock Colors;
    }
}
