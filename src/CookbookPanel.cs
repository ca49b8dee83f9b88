// Side panel attached to the station's craft inventory. Sits on the station's
// RecipeMenusContainer and drives the game's own craftable filter.
using System;
using System.Collections.Generic;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuickCookbook
{
    /// <summary>
    /// One live panel is kept in Instance. Open builds or reuses it, Close hides it but keeps it
    /// for the next station, and Discard destroys it. While a station is set, LateUpdate
    /// repositions the panel every 30th frame and recounts once after MarkDirty flags a backpack
    /// change. Refresh copies the current Cookbook source, level and picked set into the buttons,
    /// the count, the cell order and the hint.
    /// </summary>
    internal class CookbookPanel : MonoBehaviour
    {
        /// <summary>
        /// Set by Open and cleared by Discard. OnDestroy clears it only when it still points at the
        /// object being destroyed.
        /// </summary>
        public static CookbookPanel Instance;
        /// <summary>
        /// Used both as the created object's name and to find stray copies under the container in
        /// Open, so renaming it stops older copies from being swept.
        /// </summary>
        private const string ObjectName = "QuickCookbookPanel";

        // Theme: dark veil, amber hairline, warm cream ink.
        internal static readonly Color Yellow = SulfurConstants.COLOR_SulfurYellow;
        internal static readonly Color Line = new Color(0.86f, 0.61f, 0.22f, 1f);  // amber
        internal static readonly Color Cream = new Color32(236, 222, 192, 255);    // warm cream
        internal static readonly Color Ink = new Color32(28, 34, 36, 255);
        internal static readonly Color Veil = new Color(0.05f, 0.07f, 0.08f, 0.62f);

        /// <summary>
        /// Null while closed. LateUpdate, Requery and OnLevel return early on null, and Refresh
        /// then shows only "all" as on.
        /// </summary>
        private CraftingStation station;
        private TMP_FontAsset font;
        private RectTransform rt;
        private GridLayoutGroup pickerGrid;
        private ScrollRect pickerScroll;
        /// <summary>
        /// Filled once in BuildPicker. Afterwards SortCells only reorders the cells as siblings;
        /// nothing adds or removes entries.
        /// </summary>
        private readonly List<PickerCell> cells = new List<PickerCell>();
        private UiButton srcBag, srcPicked, lvlAll, lvlReady, lvlAlmost, lvlUses, clear;
        private TextMeshProUGUI countText, hint;

        /// <summary>
        /// Kept so Watch unsubscribes the same grid it subscribed to, even if the manager's
        /// backpack grid has been replaced since.
        /// </summary>
        private ItemGrid watchedBag;   // inventory the recount is hooked to
        /// <summary>
        /// Set by the backpack event and consumed in LateUpdate, so several changes within one
        /// frame cost a single recount.
        /// </summary>
        private bool dirty;            // inventory changed while the station is open
        private ItemId hovered;
        /// <summary>
        /// Only Refresh changes this, and only when given a non-negative count. While it is -1 the
        /// count text stays blank.
        /// </summary>
        private int shownCount = -1;   // ingredients shown on the screen, -1 = unknown
        private int placeTimer;        // counts up between repositions

        private const float Pad = 14f;
        /// <summary>
        /// CellSize and CellGap must match the grid's cellSize and spacing in BuildPicker, or the
        /// column count computed in Place will not fit the panel width.
        /// </summary>
        private const float CellSize = 52f;
        private const float CellGap = 6f;

        // Builds the panel for the station's container if needed, shows it, places it
        // and recounts the recipes.
        public static void Open(CraftingStation st)
        {
            // The container identifies the station UI: a different parent means the old panel
            // belongs to a UI that is no longer shown.
            RectTransform parent = st.craftInventory.RecipeMenusContainer;

            // a new container means a new station UI, so the old panel goes
            if (Instance == null || Instance.transform.parent != parent)
            {
                // Discard clears Instance first, so if Build throws, Instance stays null rather
                // than pointing at the old panel.
                Discard();
                Instance = Build(st.craftInventory);
            }

            // sweep leftover panels from earlier builds
            foreach (Transform child in parent)
                if (child.name == ObjectName && child != Instance.transform)
                    Destroy(child.gameObject);

            // As the last sibling the panel draws above the container's other children.
            Instance.transform.SetAsLastSibling();
            // Setting the station arms LateUpdate, which returns early while station is null.
            Instance.station = st;
            // Clears a hover left over from the previous visit, so the hint starts from the source
            // text.
            Instance.hovered = ItemId.None;
            Instance.gameObject.SetActive(true);
            // Watch unsubscribes before it subscribes, so reopening never hooks MarkDirty twice.
            Instance.Watch(true);
            // Placed at once; waiting for LateUpdate's timer could leave the panel at its previous
            // spot for up to 30 frames.
            Instance.Place();

            // Recounts the recipes on every open, including a reopen of the same station.
            st.UpdateVariantsCookableStatus(false);
        }

        public static void Close()
        {
            if (Instance == null) return;
            // Unhooked before the station is dropped, so backpack changes while closed no longer
            // set dirty.
            Instance.Watch(false);
            Instance.station = null;
            Instance.gameObject.SetActive(false);
        }

        public static void Discard()
        {
            // Unity defers Destroy to the end of the frame, so OnDestroy runs later. Nulling
            // Instance here lets Open build the replacement immediately, and OnDestroy's Instance
            // == this check then leaves the new panel in place.
            if (Instance != null) Destroy(Instance.gameObject);
            Instance = null;
        }

        private void Watch(bool on)
        {
            if (watchedBag != null) watchedBag.onContentsChanged -= MarkDirty;
            watchedBag = null;
            if (!on) return;

            watchedBag = StaticInstance<UIManager>.Instance.PlayerBackpackGrid;
            if (watchedBag != null) watchedBag.onContentsChanged += MarkDirty;
        }

        private void MarkDirty() { dirty = true; }

        private void LateUpdate()
        {
            if (station == null) return;

            // placeTimer counts frames and Place resets it to zero. The panel therefore follows
            // layout shifts in the container without being measured every frame.
            if (++placeTimer >= 30) Place();

            if (!dirty) return;
            dirty = false;
            // One recount covers all backpack changes flagged since the last frame.
            station.UpdateVariantsCookableStatus(false);
        }

        private void OnDestroy()
        {
            // Also covers a panel destroyed along with its parent without Close being called.
            Watch(false);
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Computes the panel rect in the container's local space. The panel sits beside the middle
        /// column, hangs from just below the sidebar divider and stops above the canvas's lower
        /// edge. Place also sets how many picker columns fit.
        /// </summary>
        private void Place()
        {
            placeTimer = 0;
            RectTransform parent = (RectTransform) transform.parent;
            // A panel that has lost its parent is left where it is.
            if (parent == null) return;

            // Everything is measured in the container's local space. The recipe sidebar
            // divider gives the edges; fixed values are the fallback when it cannot be read
            Vector2 min, max;
            float left = -274f, right = 466f, top = 78f;

            // Transform.Find with a plain name searches only direct children, so the divider must
            // be a direct child of the container.
            RectTransform side = parent.Find("Divider (2)") as RectTransform;
            if (side != null && Bounds(side, parent, out min, out max))
            {
                left = min.x;
                right = max.x;
                // The panel's top edge sits Pad below the divider. For example, a divider min.y of
                // 100 gives 86.
                top = min.y - Pad;
            }

            // The middle column is the service station grid
            float midLeft = -110f, midRight = 110f;
            // The service grid replaces the fallback only if it is active, between 60 and 420
            // wide, and within 50 of the sidebar edges. This rejects a grid that is hidden or
            // measured out of place.
            ItemGrid mid = StaticInstance<UIManager>.Instance != null ? StaticInstance<UIManager>.Instance.ServiceStationGrid : null;
            if (mid != null && mid.gameObject.activeInHierarchy &&
                Bounds((RectTransform) mid.transform, parent, out min, out max) &&
                max.x - min.x > 60f && max.x - min.x < 420f &&
                min.x > left - 50f && max.x < right + 50f)
            {
                midLeft = min.x;
                midRight = max.x;
            }

            // Fallback when no canvas is found: the panel's lower limit is 420 below its top edge.
            float bottom = top - 420f;
            Canvas canvas = GetComponentInParent<Canvas>();
            // The root canvas spans the screen, so bottom becomes 2*Pad above the screen's lower
            // edge in container space.
            if (canvas != null && Bounds((RectTransform) canvas.rootCanvas.transform, parent, out min, out max))
                bottom = min.y + 2 * Pad;

            // Beside the middle column on whichever side is wider; the width never
            // drops below 240
            float rightRoom = right - (midRight + 2 * Pad), leftRoom = midLeft - 2 * Pad - left;
            // With the fallbacks, rightRoom = 466 - (110 + 28) = 328 and leftRoom = -110 - 28 +
            // 274 = 136. The panel goes right at x = 138 with width 328. A tie also goes right.
            bool onRight = rightRoom >= leftRoom;
            // On the left the panel starts at the sidebar edge and ends 2*Pad before the middle
            // column. The 240 minimum can push it past either limit.
            float x = onRight ? midRight + 2 * Pad : left, width = Mathf.Max(onRight ? rightRoom : leftRoom, 240f);
            // For example, top 86 and bottom -472 give 558, which is clamped to 470. With the
            // fallback bottom the height is exactly 420.
            float height = Mathf.Clamp(top - bottom, 240f, 470f);

            // Bounds returns points relative to the container's pivot. With centred anchors,
            // anchoredPosition lines up with those points when that pivot is centred.
            rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
            // Top-left pivot: x and top are the panel's left and top edges, and it grows right and
            // down.
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(width, height);
            // The configured offsets are added after the layout math, so they move the panel
            // without changing its size or column count.
            rt.anchoredPosition = new Vector2(x + Plugin.PanelOffsetX.Value, top + Plugin.PanelOffsetY.Value);

            // More columns as the panel widens
            float inner = width - 2 * Pad - 12f;   // padding, plus the scrollbar
            // Width 328 gives inner 288 and floor(294 / 58) = 5 columns. Width 240 gives inner 200
            // and floor(206 / 58) = 3. Never fewer than 3.
            int fit = Mathf.Max(3, Mathf.FloorToInt((inner + CellGap) / (CellSize + CellGap)));
            pickerGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            pickerGrid.constraintCount = fit;
        }

        // Bounds of a rect expressed in a target space. Axis-aligned envelope, so a rotated
        // rect is always fully covered
        private static bool Bounds(RectTransform target, RectTransform space, out Vector2 min, out Vector2 max)
        {
            // A null target returns false with both values zeroed, and the callers keep their
            // fallback edges.
            min = max = Vector2.zero;
            if (target == null) return false;

            Vector3[] corners = new Vector3[4];
            target.GetWorldCorners(corners);

            // Starting from the extremes lets the first corner set both min and max.
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                // Converts the world corner into the target space, including that space's scale
                // and rotation. The z value is dropped.
                Vector2 p = space.InverseTransformPoint(c);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return true;
        }

        /// <summary>
        /// A call with no count keeps the last known count. Cell ranks read Cookbook state
        /// directly, so SortCells sees the same source and picks the buttons show.
        /// </summary>
        public void Refresh(int shown = -1)
        {
            if (shown >= 0) shownCount = shown;

            // without a station only "all" shows as on
            bool inStock = station != null && station.ShowCraftable;

            srcBag.SetOn(Cookbook.Source == Source.Inventory);
            srcPicked.SetOn(Cookbook.Source == Source.Picked);
            // "All" shows on whenever the craftable filter is off, whatever Level holds. The
            // stored Level is kept for when the filter comes back on.
            lvlAll.SetOn(!inStock);
            lvlReady.SetOn(inStock && Cookbook.Level == Level.Ready);
            lvlAlmost.SetOn(inStock && Cookbook.Level == Level.Almost);
            lvlUses.SetOn(inStock && Cookbook.Level == Level.Uses);

            // The clear button exists only while something is picked.
            clear.gameObject.SetActive(Cookbook.Picked.Count > 0);
            countText.text = shownCount >= 0 ? L.Format("count", shownCount) : "";

            foreach (PickerCell cell in cells) cell.Refresh();

            // Regroup: what you picked, then what you have, then what you do not have
            SortCells();

            RefreshHint();
        }

        private void SortCells()
        {
            List<PickerCell> ranked = new List<PickerCell>(cells.Count);
            // Three passes keep the build order within each rank: picked first, then held, then
            // missing.
            for (int r = 0; r < 3; r++)
                foreach (PickerCell cell in cells)
                    if (Rank(cell.Id) == r) ranked.Add(cell);

            bool moved = false;
            for (int i = 0; i < ranked.Count; i++)
            {
                // Cells are placed front to back, so each move shifts only later siblings and
                // earlier positions stay correct. Cells already in place are skipped, so a refresh
                // with no change does not reset the scroll.
                if (ranked[i].transform.GetSiblingIndex() != i)
                {
                    ranked[i].transform.SetSiblingIndex(i);
                    moved = true;
                }
            }

            // back to the top after a reorder
            if (moved && pickerScroll != null) pickerScroll.verticalNormalizedPosition = 1f;
        }

        private static int Rank(ItemId id)
        {
            // Rank 0 applies only in picked mode. In bag mode, picked copies do not lift a cell to
            // the front.
            if (Cookbook.Source == Source.Picked && Cookbook.PickedCount(id) > 0) return 0;
            return Cookbook.InventoryCount(id) > 0 ? 1 : 2;
        }

        private void RefreshHint()
        {
            if (hovered.IsValid)
            {
                int have = Cookbook.InventoryCount(hovered), picked = Cookbook.PickedCount(hovered);
                // Shows the item name in the theme yellow, followed by how many the backpack holds
                // and how many are picked.
                hint.text = $"<color=#{ColorUtility.ToHtmlStringRGB(Yellow)}>{Cookbook.Name(hovered)}</color>  " +
                    L.Format("hover.counts", have, picked);
            }
            else if (Cookbook.Source == Source.Inventory) hint.text = L.Get("hint.bag");
            else hint.text = Cookbook.Picked.Count == 0 ? L.Get("hint.empty") : L.Get("hint.picked");
        }

        /// <summary>
        /// Hovering changes only the hint. The filter and cell order stay as they are.
        /// </summary>
        internal void SetHovered(ItemId id)
        {
            hovered = id;
            RefreshHint();
        }

        private void Requery()
        {
            if (station == null) return;
            // picked ingredients only narrow the list with the craftable filter on
            if (!station.ShowCraftable && Cookbook.Source == Source.Picked && Cookbook.Picked.Count > 0)
            {
                station.ToggleCraftable(true);
                return;
            }

            station.UpdateVariantsCookableStatus(false);
        }

        private void OnSource(Source s)
        {
            // Source is stored before Requery so the recount uses it.
            Cookbook.Source = s;
            Requery();
        }

        private void OnLevel(Level? l)
        {
            if (station == null) return;

            // A null level stands for "all". The stored Level is left unchanged for later.
            if (l == null)
            {
                // "all" turns the craftable filter off
                station.ToggleCraftable(false);
                return;
            }

            // Stored before the filter is switched so the recount or toggle uses the new level.
            Cookbook.Level = l.Value;
            if (station.ShowCraftable) station.UpdateVariantsCookableStatus(false);
            else station.ToggleCraftable(true);
        }

        // Left adds a copy, right takes one away
        internal void OnCellClicked(ItemId id, PointerEventData.InputButton button)
        {
            if (button == PointerEventData.InputButton.Left)
            {
                // A left click also moves the panel into picked mode, even from bag mode. A right
                // click leaves the source alone, and other buttons only click and requery.
                Cookbook.Source = Source.Picked;
                Cookbook.AddPicked(id, +1);
            }
            else if (button == PointerEventData.InputButton.Right)
            {
                Cookbook.AddPicked(id, -1);
            }

            Click();
            Requery();
        }

        private void OnClear()
        {
            // Source is unchanged. In picked mode with an empty list, Requery just recounts.
            Cookbook.Picked.Clear();
            Requery();
        }

        internal static void Click()
        {
            // Any exception from the sound lookup or playback is swallowed, so the click handler
            // carries on.
            try
            {
                StaticInstance<SoundBankUI>.Instance.PlayClip(UISounds.UI__SelectorClick_01);
            }
            catch { /* the sound bank is optional */ }
        }

        // ================================ construction ================================

        private static CookbookPanel Build(CraftInventory ci)
        {
            // On any exception the half-built object is destroyed and the exception rethrown, so
            // Open never keeps a partial panel.
            GameObject go = new GameObject(ObjectName, typeof(RectTransform));
            try
            {
                RectTransform rt = (RectTransform) go.transform;
                rt.SetParent(ci.RecipeMenusContainer, false);
                CookbookPanel panel = go.AddComponent<CookbookPanel>();
                panel.rt = rt;

                // The font comes from the game's filter label, else any TMP text under the
                // inventory (including inactive ones), else the TMP default.
                TextMeshProUGUI fontSource = ci.FilterCraftableLabel != null ? ci.FilterCraftableLabel : ci.GetComponentInChildren<TextMeshProUGUI>(true);
                panel.font = fontSource != null ? fontSource.font : TMP_Settings.defaultFontAsset;

                go.AddComponent<Image>().color = Veil;
                Frame(rt, Line, 1f);

                VerticalLayoutGroup v = go.AddComponent<VerticalLayoutGroup>();
                v.padding = new RectOffset((int) Pad, (int) Pad, 10, (int) Pad);
                v.spacing = 7f;
                // Children are forced to full width. Heights come from their LayoutElements: fixed
                // rows stay fixed and the picker takes what is left.
                v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true;
                v.childForceExpandHeight = false;

                RectTransform title = panel.Row(rt, 30f, 6f);
                // The title and the count both flex 1, so they split the row width evenly.
                Flex(panel.Text(title, L.Get("title"), 24f, Yellow, TextAlignmentOptions.Left).gameObject, 1f);
                panel.countText = panel.Text(title, "", 15f, Cream, TextAlignmentOptions.Right);
                Flex(panel.countText.gameObject, 1f);

                panel.Divider(rt);

                panel.Caption(rt, L.Get("lbl.source"));
                RectTransform sourceRow = panel.Row(rt, 30f, 6f);
                // The lambdas capture the panel, so each button acts on the panel that built it.
                panel.srcBag = panel.Button(sourceRow, L.Get("src.bag"), () => { panel.OnSource(Source.Inventory); });
                panel.srcPicked = panel.Button(sourceRow, L.Get("src.picked"), () => { panel.OnSource(Source.Picked); });

                panel.Caption(rt, L.Get("lbl.show"));
                RectTransform levelRow = panel.Row(rt, 30f, 6f);
                panel.lvlAll = panel.Button(levelRow, L.Get("lvl.all"), () => { panel.OnLevel(null); });
                panel.lvlReady = panel.Button(levelRow, L.Get("lvl.ready"), () => { panel.OnLevel(Level.Ready); });
                panel.lvlAlmost = panel.Button(levelRow, L.Get("lvl.almost"), () => { panel.OnLevel(Level.Almost); });
                panel.lvlUses = panel.Button(levelRow, L.Get("lvl.uses"), () => { panel.OnLevel(Level.Uses); });

                // Built between the level row and the bottom row. Its flexible height absorbs the
                // leftover height.
                panel.BuildPicker(rt);

                RectTransform bottom = panel.Row(rt, 40f, 6f);
                // Without forced expansion the hint flexes while the clear button keeps its 96
                // width.
                bottom.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
                panel.hint = panel.Text(bottom, "", 15f, Cream, TextAlignmentOptions.Left);
                // Wrapping plus an ellipsis keep long item names within the 40-high row.
                panel.hint.textWrappingMode = TextWrappingModes.Normal;
                panel.hint.overflowMode = TextOverflowModes.Ellipsis;
                Flex(panel.hint.gameObject, 1f);
                panel.clear = panel.Button(bottom, L.Get("clear"), panel.OnClear);
                LayoutElement clearLe = panel.clear.gameObject.AddComponent<LayoutElement>();
                clearLe.preferredWidth = 96f;
                clearLe.flexibleWidth = 0f;

                return panel;
            }
            catch
            {
                Destroy(go);
                throw;
            }
        }

        private void BuildPicker(RectTransform parent)
        {
            GameObject go = new GameObject("Picker", typeof(RectTransform));
            RectTransform rt = (RectTransform) go.transform;
            rt.SetParent(parent, false);
            LayoutElement le = go.AddComponent<LayoutElement>();
            // Takes the spare height of the panel but never less than 60.
            le.flexibleHeight = 1f;
            le.minHeight = 60f;
            go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.22f);

            // viewport -> scroll rect -> content grid
            GameObject vpGo = new GameObject("Viewport", typeof(RectTransform));
            RectTransform vp = (RectTransform) vpGo.transform;
            vp.SetParent(rt, false);
            Stretch(vp, 3f);
            // The viewport is inset 3 on each side, and 10 on the right to leave the scrollbar its
            // lane.
            vp.offsetMax = new Vector2(-10f, -3f);   // leave the scrollbar its lane
            vpGo.AddComponent<RectMask2D>();
            vpGo.AddComponent<Image>().color = new Color(0, 0, 0, 0);

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            RectTransform content = (RectTransform) contentGo.transform;
            content.SetParent(vp, false);
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            // Top-stretched with zero size, the content matches the viewport's width. Its height
            // comes from the size fitter.
            content.sizeDelta = Vector2.zero;

            pickerGrid = contentGo.AddComponent<GridLayoutGroup>();
            pickerGrid.cellSize = new Vector2(CellSize, CellSize);
            pickerGrid.spacing = new Vector2(CellGap, CellGap);
            pickerGrid.padding = new RectOffset(3, 3, 3, 3);
            pickerGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Only the starting column count; Place replaces it to match the panel width.
            pickerGrid.constraintCount = 5;

            ContentSizeFitter fitter = contentGo.AddComponent<ContentSizeFitter>();
            // The content height follows the row count, so the scroll range matches the number of
            // cells.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The scroll rect with its own track and handle
            GameObject barGo = new GameObject("Scrollbar", typeof(RectTransform));
            RectTransform barRt = (RectTransform) barGo.transform;
            barRt.SetParent(rt, false);
            barRt.anchorMin = new Vector2(1f, 0f);
            barRt.anchorMax = new Vector2(1f, 1f);
            barRt.pivot = new Vector2(1f, 0.5f);
            // Five wide along the right edge and 8 shorter than the picker, 4 at each end, sitting
            // 2 in from the edge.
            barRt.sizeDelta = new Vector2(5f, -8f);
            barRt.anchoredPosition = new Vector2(-2f, 0f);
            barGo.AddComponent<Image>().color = new Color(Line.r, Line.g, Line.b, 0.15f);

            GameObject handleGo = new GameObject("Handle", typeof(RectTransform));
            RectTransform handleRt = (RectTransform) handleGo.transform;
            handleRt.SetParent(barRt, false);
            Stretch(handleRt, 0f);
            Image handleImg = handleGo.AddComponent<Image>();
            handleImg.color = Line;

            Scrollbar sb = barGo.AddComponent<Scrollbar>();
            sb.handleRect = handleRt;
            sb.targetGraphic = handleImg;
            // Bottom-to-top matches the vertical scroll position, where 1 is the top that
            // SortCells returns to.
            sb.direction = Scrollbar.Direction.BottomToTop;
            // Without navigation, keyboard or controller focus never lands on the bar.
            sb.navigation = new Navigation { mode = Navigation.Mode.None };

            pickerScroll = go.AddComponent<ScrollRect>();
            pickerScroll.viewport = vp;
            pickerScroll.content = content;
            pickerScroll.horizontal = false;
            pickerScroll.movementType = ScrollRect.MovementType.Clamped;
            pickerScroll.scrollSensitivity = 40f;
            pickerScroll.verticalScrollbar = sb;
            // The bar hides itself while all cells fit in the viewport.
            pickerScroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            foreach (ItemId id in Cookbook.AllIngredients())
            {
                ItemDefinition def = Cookbook.Def(id);
                // Ingredients with no definition get no cell and are never shown or ranked.
                if (def == null) continue;
                cells.Add(PickerCell.Create(this, content, id, def));
            }
        }

        // ----------------------------- small builders -----------------------------

        internal TMP_FontAsset Font => font;

        internal TextMeshProUGUI Text(Transform parent, string text, float size, Color color, TextAlignmentOptions align)
        {
            GameObject go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            if (font != null) t.font = font;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.text = text;
            // Text takes no pointer events, so clicks and hovers reach the element underneath.
            t.raycastTarget = false;
            t.richText = true;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            return t;
        }

        // Upper case and dimmed, for small labels
        private void Caption(Transform parent, string text)
        {
            // Seventy percent cream at a fixed 16 height keeps the labels smaller than the
            // buttons.
            Fixed(Text(parent, text.ToUpperInvariant(), 13f, new Color(Cream.r, Cream.g, Cream.b, 0.7f),
                TextAlignmentOptions.BottomLeft).gameObject, 16f);
        }

        private void Divider(Transform parent)
        {
            GameObject go = new GameObject("Divider", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            Image img = go.AddComponent<Image>();
            img.color = Line;
            img.raycastTarget = false;
            // A 1-unit amber line across the full layout width.
            Fixed(go, 1f);
        }

        private RectTransform Row(Transform parent, float height, float spacing)
        {
            GameObject go = new GameObject("Row", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            HorizontalLayoutGroup h = go.AddComponent<HorizontalLayoutGroup>();
            h.spacing = spacing;
            h.childControlWidth = h.childControlHeight = true;
            h.childForceExpandWidth = true;
            h.childForceExpandHeight = true;
            h.childAlignment = TextAnchor.MiddleLeft;
            // A fixed height in the vertical stack; its children fill that height and share the
            // width.
            Fixed(go, height);
            return (RectTransform) go.transform;
        }

        private UiButton Button(Transform parent, string label, Action onClick)
        {
            GameObject go = new GameObject("Btn_" + label, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            UiButton b = go.AddComponent<UiButton>();
            b.Bg = go.AddComponent<Image>();
            // The Bg, Frame and Label fields are filled before Apply is called.
            b.Frame = Frame((RectTransform) go.transform, Line, 1f);
            b.Label = Text(go.transform, label, 16f, Yellow, TextAlignmentOptions.Center);
            b.Label.enableAutoSizing = true;
            b.Label.fontSizeMin = 11f;
            b.Label.fontSizeMax = 16f;
            // The label fills the button inset 3 and shrinks from 16 down to 11 to fit the label
            // text.
            Stretch((RectTransform) b.Label.transform, 3f);
            b.OnClick = onClick;
            b.Apply();
            return b;
        }

        // Four hairline rects, so the border colour and width are whatever the call says.
        internal static Image[] Frame(RectTransform parent, Color color, float width)
        {
            // Edges are top, bottom, left and right by index. Each stretches along its edge, with
            // width across it and centred on it, so half the hairline lies outside the parent.
            Image[] edges = new Image[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject e = new GameObject("Frame", typeof(RectTransform));
                RectTransform r = (RectTransform) e.transform;
                r.SetParent(parent, false);

                // Out of layout, or the container stacks the four hairlines into a column
                // instead of laying them over the parent's edges.
                e.AddComponent<LayoutElement>().ignoreLayout = true;

                bool horizontal = i < 2;
                r.anchorMin = horizontal ? new Vector2(0f, i == 0 ? 1f : 0f) : new Vector2(i == 2 ? 0f : 1f, 0f);
                r.anchorMax = horizontal ? new Vector2(1f, i == 0 ? 1f : 0f) : new Vector2(i == 2 ? 0f : 1f, 1f);
                r.pivot = new Vector2(0.5f, 0.5f);
                r.sizeDelta = horizontal ? new Vector2(0f, width) : new Vector2(width, 0f);
                r.anchoredPosition = Vector2.zero;

                Image img = e.AddComponent<Image>();
                img.color = color;
                img.raycastTarget = false;
                edges[i] = img;
            }
            return edges;
        }

        internal static void Fixed(GameObject go, float height)
        {
            // An existing LayoutElement is reused, so Fixed and Flex can both apply to the same
            // object without conflict.
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            le.minHeight = le.preferredHeight = height;
            le.flexibleHeight = 0f;
        }

        private static void Flex(GameObject go, float w)
        {
            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null) le = go.AddComponent<LayoutElement>();
            le.flexibleWidth = w;
        }

        internal static void Stretch(RectTransform r, float inset)
        {
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = new Vector2(inset, inset);
            r.offsetMax = new Vector2(-inset, -inset);
        }
    }
}
