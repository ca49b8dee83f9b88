/*
 * Writes a one-time text description of the cooking UI and a screenshot into a folder under the
 * BepInEx root. RunOnce sets a static flag and starts a coroutine hosted on the cookbook panel.
 * After a short delay, the coroutine records the chain from the craft inventory transform up to
 * the scene root, with siblings, and then the subtree below it. Describe turns each node into a
 * single line listing its rect, anchors and its Image or TextMeshPro details.
 */
using System.Collections;
using System.IO;
using System.Text;
using PerfectRandom.Sulfur.Gameplay;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuickCookbook
{
    /// <summary>One-shot inspection of the cooking UI: every node with its rect, anchors,
    /// colors, texts and fonts, plus a screenshot.</summary>
    internal static class UiDump
    {
        private static bool done;

        public static void RunOnce(CraftingStation st)
        {
            // Without a panel instance to host the coroutine, it returns before setting the flag,
            // so a later station opening can still dump.
            if (done || CookbookPanel.Instance == null) return;
            // The flag is set before the coroutine runs, so even a dump that fails partway is not
            // retried this session.
            done = true;
            CookbookPanel.Instance.StartCoroutine(Run(st));
        }

        private static IEnumerator Run(CraftingStation st)
        {
            // Realtime waiting still elapses when the game's time scale is zero, as it may be in
            // menus.
            yield return new WaitForSecondsRealtime(0.75f);
            string dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "QuickCookbook-dump");
            Directory.CreateDirectory(dir);
            var sb = new StringBuilder();
            Transform root = st.inventoryUI.TransformCraftInventory;

            sb.AppendLine($"Screen {Screen.width}x{Screen.height}");

            // The path from the grid up to the root, with the siblings met on the way.
            sb.AppendLine("== Path to root ==");
            // Each ancestor is listed with its siblings, inactive ones marked "(off)".
            for (Transform t = root; t != null; t = t.parent)
            {
                sb.Append(Describe(t)).AppendLine();
                if (t.parent != null)
                    foreach (Transform sib in t.parent)
                        if (sib != t) sb.Append("    sibling: ").Append(sib.name)
                            .Append(sib.gameObject.activeSelf ? "" : " (off)").AppendLine();
            }

            sb.AppendLine();
            sb.AppendLine("== Craft inventory subtree ==");
            Walk(root, 0, sb);
            File.WriteAllText(Path.Combine(dir, "craft-ui.txt"), sb.ToString());
            // Unity captures the screenshot at the end of the frame, so the png can appear after
            // the log line.
            ScreenCapture.CaptureScreenshot(Path.Combine(dir, "craft-ui.png"));
            Plugin.Log.LogInfo("UI dump written to " + dir);
        }

        private static void Walk(Transform t, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(Describe(t)).AppendLine();
            // Nodes at depth 15 are still described, but their children are not, so the subtree
            // prints levels 0 to 15 at most.
            if (depth > 14) return;
            foreach (Transform child in t) Walk(child, depth + 1, sb);
        }

        private static string Describe(Transform t)
        {
            var sb = new StringBuilder();
            sb.Append(t.name);
            if (!t.gameObject.activeSelf) sb.Append(" [off]");
            if (t is RectTransform rt)
            {
                Rect r = rt.rect;
                // Width and height are rounded to whole units.
                sb.Append($" rect=({r.width:0}x{r.height:0}) aMin={rt.anchorMin} aMax={rt.anchorMax} piv={rt.pivot} pos={rt.anchoredPosition}");
            }
            foreach (Component c in t.GetComponents<Component>())
            {
                // Null entries, which GetComponents returns for missing scripts, are skipped, and
                // so is the Transform itself.
                if (c == null || c is Transform) continue;
                sb.Append(" | ").Append(c.GetType().Name);
                if (c is Image img)
                    sb.Append($"(sprite={(img.sprite ? img.sprite.name : "-")} type={img.type} color={img.color})");
                else if (c is TextMeshProUGUI tm)
                    sb.Append($"(font={(tm.font ? tm.font.name : "-")} size={tm.fontSize} color={tm.color} text=\"{Trim(tm.text)}\")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Cuts text to 40 characters plus an ellipsis and turns newlines into spaces, so each node
        /// stays on one line. A 50-character label keeps its first 40.
        /// </summary>
        private static string Trim(string s) =>
            string.IsNullOrEmpty(s) ? "" : (s.Length > 40 ? s.Substring(0, 40) + "…" : s).Replace("\n", " ");
    }
}
