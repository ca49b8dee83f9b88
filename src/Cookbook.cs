/*
 * Evaluates cooking recipes against either a counted inventory snapshot or a hand-picked
 * selection, then filters and ranks them. Static fields hold the chosen source, the filter level,
 * the picked counts, the snapshot and a sorted ingredient cache. In inventory mode,
 * SnapshotInventory must run before Evaluate, because Have reads the snapshot rather than the live
 * grids. Evaluate builds one Match per recipe, Passes applies the current level, and Score orders
 * the recipes that pass, lowest first.
 */
using System.Collections.Generic;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Gameplay;

namespace QuickCookbook
{
    /// <summary>One evaluation of a recipe against the selection.</summary>
    struct Match
    {
        public int MissingUnits;   // total units short      (lower  = closer)
        public int MissingTypes;   // distinct types short   (lower  = closer)
        public int UsedTypes;      // recipe ingredient types with at least one on hand

        /// <summary>
        /// When no units are short, no types are short either, so MissingTypes is also zero.
        /// </summary>
        public bool Ready => MissingUnits == 0;
    }

    /// <summary>Game data lookups + the filtering/scoring maths.</summary>
    static class Cookbook
    {
        // ---- shared state ----
        public static Source Source = Source.Inventory;
        public static Level  Level  = Level.Ready;
        public static readonly Dictionary<ItemId, int> Picked = new Dictionary<ItemId, int>();
        /// <summary>
        /// Holds only ingredients from AllIngredients with at least one unit, so an absent key
        /// means zero.
        /// </summary>
        static readonly Dictionary<ItemId, int> invSnapshot = new Dictionary<ItemId, int>();
        /// <summary>
        /// Null means not yet built; the next AllIngredients call rebuilds and sorts it.
        /// </summary>
        static List<ItemId> ingredientCache;

        // ---- recipe data ----

        public static List<RecipeData> CookingRecipes
            => StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase.cookingRecipes;

        /// <summary>
        /// Any station type other than General counts as cooking, and a null station does not.
        /// </summary>
        public static bool IsCookingStation(CraftingStation st)
            => st != null && st.craftingType != CraftingType.General;

        public static ItemDefinition Def(ItemId id)
        {
            if (!id.IsValid) return null;
            // Any exception from the lookup becomes null, so callers treat a broken reference the
            // same as a missing asset.
            try { return AssetAccess.GetAsset(id); } catch { return null; }
        }

        public static string Name(ItemId id)
        {
            var d = Def(id);
            // Uses the asset name when the localized name is null, and an empty string for invalid
            // or missing ids.
            return d != null ? (d.LocalizedDisplayName ?? d.name) : "";
        }

        /// <summary>Skip recipes that can't be crafted or point at missing assets.</summary>
        public static bool IsUsable(RecipeData r)
        {
            if (!r.canBeCrafted || r.itemsNeeded == null) return false;
            if (Def(r.createsItem) == null) return false;
            foreach (var ing in r.itemsNeeded)
                if (Def(ing.item) == null) return false;
            return true;
        }

        /// <summary>Every ingredient that appears in at least one usable recipe, A-to-Z.</summary>
        public static List<ItemId> AllIngredients()
        {
            // Later changes to the recipe list are not seen until InvalidateLocalization clears
            // the cache.
            if (ingredientCache != null) return ingredientCache;

            var seen = new HashSet<ItemId>();
            foreach (var r in CookingRecipes)
            {
                if (!IsUsable(r)) continue;
                foreach (var ing in r.itemsNeeded) seen.Add(ing.item);
            }

            var list = new List<ItemId>(seen);
            var names = new Dictionary<ItemId, string>();
            // Each name is fetched once here, so the sort comparer does not repeat asset lookups.
            foreach (var id in list) names[id] = Name(id);
            list.Sort((a, b) => string.Compare(names[a], names[b], System.StringComparison.CurrentCultureIgnoreCase));

            ingredientCache = list;
            return ingredientCache;
        }

        public static void InvalidateLocalization() => ingredientCache = null;

        // ---- inventory ----

        /// <summary>Count every ingredient we might care about in the backpack + service station grid.</summary>
        public static void SnapshotInventory()
        {
            invSnapshot.Clear();
            var ui = StaticInstance<UIManager>.Instance;
            ItemGrid bag = ui != null ? ui.PlayerBackpackGrid : null;
            // Without a backpack grid the snapshot stays empty, so every inventory count reads
            // zero.
            if (bag == null) return;

            // The service station grid counts as reachable inventory too; ignoring it
            // would make every ingredient stashed there wrongly register as missing.
            ItemGrid station = ui.ServiceStationGrid;

            foreach (var id in AllIngredients())
            {
                int n = bag.ItemCount(id);
                if (station != null) n += station.ItemCount(id);
                if (n > 0) invSnapshot[id] = n;
            }
        }

        public static int InventoryCount(ItemId id) => invSnapshot.TryGetValue(id, out int n) ? n : 0;
        public static int PickedCount(ItemId id)    => Picked.TryGetValue(id, out int n) ? n : 0;
        public static int Have(ItemId id) => Source == Source.Inventory ? InventoryCount(id) : PickedCount(id);

        public static void AddPicked(ItemId id, int delta)
        {
            int n = PickedCount(id) + delta;
            // Removing at zero or below keeps Picked free of non-positive entries; for example, 2
            // plus -3 removes the key.
            if (n <= 0) Picked.Remove(id);
            else Picked[id] = n;
        }

        // ---- recipe evaluation ----

        /// <summary>How does this recipe stack up against what we've got?</summary>
        public static Match Evaluate(RecipeData r)
        {
            var m = new Match();
            foreach (var ing in r.itemsNeeded)
            {
                int have = Have(ing.item);
                if (have > 0) m.UsedTypes++;
                // Example: needing 3 of A with 1 on hand gives UsedTypes 1, MissingTypes 1 and
                // MissingUnits 2; also needing 2 of B with none raises these to MissingTypes 2 and
                // MissingUnits 4.
                if (have < ing.quantity)
                {
                    m.MissingTypes++;
                    m.MissingUnits += ing.quantity - have;
                }
            }
            return m;
        }

        public static bool Passes(Match m)
        {
            switch (Level)
            {
                case Level.Ready:     return m.Ready;                 // every ingredient covered
                case Level.Almost:    return m.MissingTypes <= 1;     // covered, or one type off
                // Reached for any Level other than Ready or Almost.
                default:              return m.UsedTypes > 0;          // at least one on hand
            }
        }

        /// <summary>Lower = closer to cookable. Weights missing units above ingredient types on hand.</summary>
        public static int Score(Match m)
        {
            // Each missing unit costs 100, which outweighs the types on hand while a recipe has
            // fewer than 100 of them; for example, 2 missing units with 3 types on hand scores
            // 197, and a ready recipe with 2 types scores -2.
            return m.MissingUnits * 100 - m.UsedTypes;
        }
    }
}
