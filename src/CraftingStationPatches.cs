/*
 * Harmony patches on the crafting station that apply only to cooking stations. PopulateRecipesMenu
 * rebuilds the recipe list so that it covers every usable recipe, learned or not, with one entry
 * per product. UpdateVariantsCookableStatus is replaced by Filter, which hides entries, ranks them
 * with the cookbook's scoring and tags unlearned ones. The UI enter and exit hooks open and close
 * the panel. A separate patch on CookItem teaches an unlearned recipe after a quick cook. Every
 * replacement catches its own failures and falls back to the game's method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Gameplay;
using UnityEngine;

namespace QuickCookbook
{
    [HarmonyPatch(typeof(CraftingStation))]
    internal static class CraftingStationPatches
    {
        /// <summary>
        /// Keys combine the location and the exception type name. The set is never cleared, so each
        /// pair is logged once per session.
        /// </summary>
        private static readonly HashSet<string> reported = new();

        /// <summary>Once per kind of failure: without it a broken step would pour a stack
        /// trace into the log on every single list refresh.</summary>
        internal static void Report(string where, Exception e)
        {
            if (reported.Add(where + e.GetType().Name))
                Plugin.Log.LogError($"{where} failed, using the game's own behaviour instead: {e}");
        }

        /// <summary>Lists every usable recipe the station offers, learned or not, grouped by
        /// the product it makes.</summary>
        [HarmonyPrefix]
        [HarmonyPatch("PopulateRecipesMenu")]
        private static bool PopulateRecipesMenu(CraftingStation __instance)
        {
            // Returning true lets the game's own method run. That happens for non-cooking stations
            // or when listing unlearned recipes is off.
            if (!Cookbook.IsCookingStation(__instance) || !Plugin.ShowUnlearned.Value) return true;
            try
            {
                CraftingStation st = __instance;
                // Destroy takes effect at the end of the frame, so destroying the children while
                // enumerating them skips none.
                foreach (Transform old in st.craftInventory.RecipeScrollViewContent)
                    UnityEngine.Object.Destroy(old.gameObject);
                st.recipesByProduct.Clear();

                foreach (RecipeData r in st.GetAvailableRecipes())
                {
                    if (!Cookbook.IsUsable(r)) continue;
                    // TryAdd creates the list only for the first recipe of a product, and later
                    // recipes for that product join it as variants. For example, two recipes
                    // making the same item give one list entry with two variants. Contains keeps a
                    // recipe offered twice from being added twice.
                    st.recipesByProduct.TryAdd(r.createsItem, new List<RecipeData>());
                    List<RecipeData> variants = st.recipesByProduct[r.createsItem];
                    if (!variants.Contains(r)) variants.Add(r);
                }

                st.recipeListItems.Clear();
                // One list entry per product, in the dictionary's key order. Filter later reorders
                // them.
                foreach (ItemId product in st.recipesByProduct.Keys)
                {
                    RecipeListItem li = UnityEngine.Object.Instantiate(st.craftInventory.RecipeListItem,
                        st.craftInventory.RecipeScrollViewContent).GetComponent<RecipeListItem>();
                    li.SetToProduct(Cookbook.Def(product), st);
                    st.recipeListItems.Add(li);
                }

                st.SetChosenProduct(st.lastShownProduct);
                st.craftInventory.RecipeMenusContainer.gameObject.SetActive(true);
                st.UpdateNothingFoundText();
                st.SyncHeaders();
                st.ToggleCraftable(st.ShowCraftable);
                // False skips the original method, because the list is already built.
                return false;
            }
            catch (Exception e) { Report("Recipe list", e); return true; }
        }

        [HarmonyPrefix]
        [HarmonyPatch("UpdateVariantsCookableStatus")]
        private static bool UpdateVariantsCookableStatus(CraftingStation __instance, bool afterCrafting)
        {
            // Only cooking stations get the custom filter. Others keep the game's behavior.
            if (!Cookbook.IsCookingStation(__instance)) return true;
            try { Filter(__instance, afterCrafting); return false; }
            catch (Exception e) { Report("Recipe filter", e); return true; }
        }

        private static void Filter(CraftingStation st, bool afterCrafting)
        {
            // Takes the inventory snapshot before evaluating, so every recipe is scored against
            // the same counts.
            Cookbook.SnapshotInventory();
            // Everything shows when the craftable toggle is off, or when the Picked source has
            // nothing picked yet, since no recipe could pass an empty selection.
            bool showAll = !st.ShowCraftable || (Cookbook.Source == Source.Picked && Cookbook.Picked.Count == 0);

            var visible = new List<(RecipeListItem item, int rank, string name)>();
            foreach (RecipeListItem li in st.recipeListItems)
            {
                if (li == null) continue;
                // Every entry is hidden first, and only the entries collected in visible are shown
                // again below.
                li.Hide();
                if (li.Product == null || !st.recipesByProduct.TryGetValue(li.Product.id, out List<RecipeData> variants))
                    continue;

                // A product's rank is its lowest score over its usable variants. With variants
                // scoring 2 and 5, it ranks 2. One passing variant is enough to show the whole
                // product.
                int best = int.MaxValue;
                bool show = showAll;
                foreach (RecipeData r in variants)
                {
                    if (!Cookbook.IsUsable(r)) continue;
                    Match m = Cookbook.Evaluate(r);
                    best = Mathf.Min(best, Cookbook.Score(m));
                    if (!show && Cookbook.Passes(m)) show = true;
                }
                // In show-all mode every rank is 0, so the sort falls back to alphabetical order.
                if (show) visible.Add((li, showAll ? 0 : best, li.Product.LocalizedDisplayName ?? ""));
            }

            // Lower rank first, then name, ignoring case under the current culture.
            visible.Sort((a, b) => a.rank != b.rank ? a.rank.CompareTo(b.rank)
                                 : string.Compare(a.name, b.name, StringComparison.CurrentCultureIgnoreCase));
            for (int i = 0; i < visible.Count; i++)
            {
                RecipeListItem li = visible[i].item;
                // Visible entries take sibling indices 0..n-1 in sorted order, which places them
                // ahead of the hidden ones.
                li.transform.SetSiblingIndex(i);
                li.Show();
                TagUnlearned(st, li);
            }

            foreach (RecipeListItemVariant v in st.variants)
                if (v != null) v.UpdateCanCook();

            // The chosen product is restored only after a cook.
            if (afterCrafting) st.SetLastChosenProduct();
            st.UpdateNothingFoundText();

            // The panel receives the number of visible products.
            if (CookbookPanel.Instance != null)
                CookbookPanel.Instance.Refresh(visible.Count);
        }

        /// <summary>No tag when at least one variant is already learned, because choosing that
        /// variant cooks something known. Reads as small golden text after the name.</summary>
        private static void TagUnlearned(CraftingStation st, RecipeListItem li)
        {
            // An empty setting uses the localized "new", and "-" disables tagging.
            string tag = string.IsNullOrEmpty(Plugin.NewRecipeTag.Value) ? L.Get("tag.new") : Plugin.NewRecipeTag.Value;
            if (tag == "-" || li.productName == null) return;
            // The text is rebuilt from the display name each time, so repeated filtering never
            // stacks a second tag, and a product learned since the last pass loses its tag.
            if (st.recipesByProduct[li.Product.id].Any(r => r.IsLearned))
            {
                li.productName.text = li.Product.LocalizedDisplayName;
                return;
            }
            li.productName.text = li.Product.LocalizedDisplayName +
                $" <size=70%><color=#FAA940>{tag}</color></size>";
        }

        [HarmonyPostfix]
        [HarmonyPatch("UIOnEnter")]
        private static void UIOnEnter(CraftingStation __instance)
        {
            try
            {
                // Opening a non-cooking station closes any open cookbook panel.
                if (!Cookbook.IsCookingStation(__instance)) { CookbookPanel.Close(); return; }
                CookbookPanel.Open(__instance);
                // Runs only after Open, because the dump needs the panel instance to host its
                // coroutine.
                if (Plugin.DumpUi.Value) UiDump.RunOnce(__instance);
            }
            catch (Exception e) { Report("Cookbook panel", e); CookbookPanel.Discard(); }
        }

        [HarmonyPostfix]
        [HarmonyPatch("UIOnExit")]
        private static void UIOnExit(CraftingStation __instance) => CookbookPanel.Close();
    }

    /// <summary>
    /// The Prefix reads HasIngredients before CookItem runs. The Postfix therefore teaches the
    /// recipe only when the ingredients were there at the moment of cooking, whatever the cook then
    /// does to them.
    /// </summary>
    [HarmonyPatch(typeof(RecipeListItemVariant), nameof(RecipeListItemVariant.CookItem))]
    internal static class QuickCookPatch
    {
        private static void Prefix(RecipeListItemVariant __instance, out bool __state) =>
            __state = __instance.HasIngredients;

        private static void Postfix(RecipeListItemVariant __instance, bool __state)
        {
            try
            {
                RecipeData recipe = __instance.thisRecipe;
                // No learning when the cook had no ingredients, when the option is off, or when
                // the recipe is already known.
                if (!__state || !Plugin.LearnOnQuickCook.Value || recipe.IsLearned) return;
                recipe.Learn();
                if (__instance.myStation != null) __instance.myStation.SetLastChosenProduct();
            }
            catch (Exception e) { CraftingStationPatches.Report("Learn on quick cook", e); }
        }
    }
}
