/*
 * A clickable box that repaints its background, frame and label from two flags: a selected state
 * set from outside through SetOn, and a hover state tracked from pointer enter and exit. Apply
 * derives every color from the panel's accent, so both flags feed one repaint. A left click plays
 * the panel's click and then calls OnClick.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuickCookbook
{
    /// <summary>Clickable box: outline + label tint, inverted when selected.</summary>
    internal class UiButton : MonoBehaviour,
        IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Bg;
        public Image[] Frame;
        public TextMeshProUGUI Label;
        public Action OnClick;
        private bool on, hover;

        public void SetOn(bool value)
        {
            // Returning early on an unchanged value skips a repaint when callers set the same
            // state on every refresh.
            if (on == value) return;
            on = value;
            Apply();
        }

        public void Apply()
        {
            Color accent = CookbookPanel.Yellow;
            // Selected wins over hover: a solid accent fill with ink text, then a faint accent
            // wash, otherwise almost transparent.
            Bg.color = on ? accent : hover ? new Color(accent.r, accent.g, accent.b, 0.18f) : new Color(0f, 0f, 0f, 0.01f);
            Label.color = on ? CookbookPanel.Ink : accent;
            foreach (Image f in Frame)
                f.color = new Color(accent.r, accent.g, accent.b, on || hover ? 1f : 0.55f);
        }

        public void OnPointerClick(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            CookbookPanel.Click();
            OnClick?.Invoke();
        }

        public void OnPointerEnter(PointerEventData e) { hover = true; Apply(); }
        public void OnPointerExit(PointerEventData e) { hover = false; Apply(); }
    }
}
