/*
 * One ingredient tile of the picker, built in code by Create and repainted by Refresh from the
 * cookbook's shared counts. Which count it shows depends on the global ingredient source: the
 * backpack quantity or the hand-picked quantity. Clicks are passed to the panel with the mouse
 * button, and hovering reports this item id to the panel, or ItemId.None on exit, so the panel can
 * show details for the item under the pointer.
 */
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuickCookbook
{
    /// <summary>Ingredient cell of the picker. Left click picks one, right click takes one back.</summary>
    internal class PickerCell : MonoBehaviour,
        IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private CookbookPanel panel;
        private ItemId id;
        private Image bg;
        private Image[] frame;
        private Image icon;
        private TextMeshProUGUI count;
        private bool hover;

        public ItemId Id => id;

        /// <summary>
        /// Builds the tile in this order: a background image, a one-unit frame, the artwork inset
        /// by 5 units, and a bold outlined count anchored bottom-right and inset by 3 units. The
        /// icon is disabled when the definition has no artwork.
        /// </summary>
        public static PickerCell Create(CookbookPanel panel, Transform parent, ItemId id, ItemDefinition def)
        {
            var go = new GameObject("Ing_" + def.name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var cell = go.AddComponent<PickerCell>();
            cell.panel = panel;
            cell.id = id;

            cell.bg = go.AddComponent<Image>();
            cell.frame = CookbookPanel.Frame((RectTransform)go.transform, CookbookPanel.Line, 1f);

            var icon = new GameObject("Icon", typeof(RectTransform));
            icon.transform.SetParent(go.transform, false);
            CookbookPanel.Stretch((RectTransform)icon.transform, 5f);
            cell.icon = icon.AddComponent<Image>();
            cell.icon.sprite = def.artwork;
            cell.icon.preserveAspect = true;
            // The icon does not take raycasts, so pointer events land on the cell itself.
            cell.icon.raycastTarget = false;
            if (cell.icon.sprite == null) cell.icon.enabled = false;

            cell.count = panel.Text(go.transform, "", 15f, Color.white, TextAlignmentOptions.BottomRight);
            CookbookPanel.Stretch((RectTransform)cell.count.transform, 3f);
            cell.count.fontStyle = FontStyles.Bold;
            cell.count.outlineWidth = 0.25f;
            cell.count.outlineColor = new Color32(0, 0, 0, 255);
            return cell;
        }

        /// <summary>
        /// Example: with 3 in the bag and 1 picked, the Picked source shows "1" on a strong accent
        /// fill, and the Inventory source shows "3". A zero count leaves the text empty and dims
        /// the icon unless the cell is hovered.
        /// </summary>
        public void Refresh()
        {
            int avail = Cookbook.InventoryCount(id);
            int picked = Cookbook.PickedCount(id);
            bool onPicked = Cookbook.Source == Source.Picked;
            int active = onPicked ? picked : avail;

            Color accent = CookbookPanel.Yellow;
            bg.color = onPicked && picked > 0 ? new Color(accent.r, accent.g, accent.b, 0.35f)
                     : hover ? new Color(accent.r, accent.g, accent.b, 0.15f)
                     : new Color(0f, 0f, 0f, 0.25f);
            foreach (Image f in frame)
                f.color = new Color(accent.r, accent.g, accent.b, hover || (onPicked && picked > 0) ? 1f : 0.35f);
            icon.color = new Color(1f, 1f, 1f, active > 0 || hover ? 1f : 0.35f);

            count.text = active > 0 ? active.ToString() : "";
        }

        /// <summary>
        /// The button is forwarded as is, so the panel decides what a left or right click does.
        /// </summary>
        public void OnPointerClick(PointerEventData e) => panel.OnCellClicked(id, e.button);

        public void OnPointerEnter(PointerEventData e)
        {
            hover = true;
            Refresh();
            panel.SetHovered(id);
        }

        public void OnPointerExit(PointerEventData e)
        {
            hover = false;
            Refresh();
            // None clears the panel's hovered item.
            panel.SetHovered(ItemId.None);
        }
    }
}
