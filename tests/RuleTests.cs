/*
 * The rules the jobs rest on: the cookbook's maths and inventory, the filter's show-all and tag
 * rules, the panel's placement, and the patches' fallback to the game's own methods.
 */
using System;
using System.IO;
using System.Linq;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Gameplay;
using QuickCookbook.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuickCookbook.Tests
{
    public class CookbookRules
    {
        /// <summary>
        /// Builds a recipe that always makes Bread and needs each named item in the given count,
        /// looked up by name in the host's item table.
        /// </summary>
        private static RecipeData Recipe(Host h, params (string item, int n)[] needs)
        {
            var r = new RecipeData { createsItem = h.Items["Bread"] };
            foreach (var (item, n) in needs) r.itemsNeeded.Add(new ItemQuantity { item = h.Items[item], quantity = n });
            return r;
        }

        [Fact]
        public void EvaluateAndScoreFollowTheExamples()
        {
            Host h = Game.New();
            // Picked as the source makes Evaluate count what the player has picked, so the one
            // Fish added next is all that is held.
            Cookbook.Source = Source.Picked;
            Cookbook.AddPicked(h.Items["Fish"], 1);
            // Needs 3 Fish with 1 held: Fish counts as used, it is the one missing type, and 3 - 1
            // leaves 2 missing units.
            Match a = Cookbook.Evaluate(Recipe(h, ("Fish", 3)));
            Assert.Equal((1, 1, 2), (a.UsedTypes, a.MissingTypes, a.MissingUnits));
            // Adding 2 Salt that is not held makes a second missing type and adds its 2 units to
            // the 2 Fish still short, giving 4.
            Match ab = Cookbook.Evaluate(Recipe(h, ("Fish", 3), ("Salt", 2)));
            Assert.Equal((1, 2, 4), (ab.UsedTypes, ab.MissingTypes, ab.MissingUnits));
            // The expected scores are fixed by example; a match missing nothing with two used
            // types scores -2.
            Assert.Equal(197, Cookbook.Score(new Match { MissingUnits = 2, MissingTypes = 1, UsedTypes = 3 }));
            Assert.Equal(-2, Cookbook.Score(new Match { UsedTypes = 2 }));
        }

        [Fact]
        public void PassesDependsOnTheLevel()
        {
            // The four matches step down from nothing missing, to one type short, to two types
            // short, to nothing held at all.
            var ready = new Match { UsedTypes = 1 };
            var oneShort = new Match { MissingUnits = 3, MissingTypes = 1, UsedTypes = 1 };
            var twoShort = new Match { MissingUnits = 2, MissingTypes = 2, UsedTypes = 1 };
            var noneHeld = new Match { MissingUnits = 1, MissingTypes = 1 };
            // Level is static state shared with the other tests, so each check sets it before
            // asking Passes.
            Cookbook.Level = Level.Ready;
            // Ready passes only a match with nothing missing.
            Assert.True(Cookbook.Passes(ready) && !Cookbook.Passes(oneShort));
            Cookbook.Level = Level.Almost;
            // Almost lets one missing type through but not two.
            Assert.True(Cookbook.Passes(oneShort) && !Cookbook.Passes(twoShort));
            Cookbook.Level = Level.Uses;
            // Uses passes any number of missing types as long as at least one needed type is held,
            // so noneHeld fails.
            Assert.True(Cookbook.Passes(twoShort) && !Cookbook.Passes(noneHeld));
        }

        [Fact]
        public void IsUsableRejectsUncraftableRecipesAndMissingItems()
        {
            Host h = Game.New();
            Assert.True(Cookbook.IsUsable(Recipe(h, ("Fish", 1))));
            RecipeData uncraftable = Recipe(h, ("Fish", 1));
            uncraftable.canBeCrafted = false;
            Assert.False(Cookbook.IsUsable(uncraftable));
            // A null needs list must be rejected rather than read.
            Assert.False(Cookbook.IsUsable(new RecipeData { createsItem = h.Items["Bread"], itemsNeeded = null }));
            // One needed item that cannot be used rejects the whole recipe, even though Fish alone
            // passed above.
            Assert.False(Cookbook.IsUsable(Recipe(h, ("Fish", 1), ("Dragon Egg", 1))));
            // With no needs at all, the product alone decides, and this one rejects the recipe.
            Assert.False(Cookbook.IsUsable(new RecipeData { createsItem = h.Items["Dragon Egg"] }));
        }

        [Fact]
        public void AddPickedDropsCountsThatReachZero()
        {
            Host h = Game.New();
            ItemId fish = h.Items["Fish"];
            // Adding 2 and then -3 gives -1, and the entry is removed instead of being kept at
            // zero or below.
            Cookbook.AddPicked(fish, 2);
            Cookbook.AddPicked(fish, -3);
            Assert.False(Cookbook.Picked.ContainsKey(fish));
            // A negative count for an item that is no longer listed must not bring a negative
            // entry back.
            Cookbook.AddPicked(fish, -1);
            Assert.Empty(Cookbook.Picked);
        }

        [Fact]
        public void SnapshotAddsTheServiceGridWhenThereIsOne()
        {
            Host h = Game.New();
            ItemId fish = h.Items["Fish"];
            h.Bag.AddItem(fish, 1);
            h.Service.AddItem(fish, 2);
            // The snapshot sums both grids: 1 in the bag plus 2 at the station gives 3.
            Cookbook.SnapshotInventory();
            Assert.Equal(3, Cookbook.InventoryCount(fish));
            // With no service grid only the bag's 1 is counted.
            StaticInstance<UIManager>.Instance.ServiceStationGrid = null;
            Cookbook.SnapshotInventory();
            Assert.Equal(1, Cookbook.InventoryCount(fish));
            // With neither grid the count falls to 0 instead of failing.
            StaticInstance<UIManager>.Instance.PlayerBackpackGrid = null;
            Cookbook.SnapshotInventory();
            Assert.Equal(0, Cookbook.InventoryCount(fish));
        }
    }

    public class FilterRules
    {
        [Fact]
        public void PickedWithNothingPickedShowsAllAToZ()
        {
            Host h = Game.New();
            h.Do("add bag 1 Fish");
            h.Do("add bag 1 Salt");
            h.Do("open cooking");
            h.Do("craftable on");
            // Nothing has been picked yet, so Picked shows every recipe sorted A to Z instead of
            // an empty list.
            h.Do("click Picked");
            Assert.Equal(new[] { "Bread new", "Broth new", "Fish Stew new", "Grilled Fish", "Onion Soup" }, h.Entries());
        }

        [Fact]
        public void TagFollowsTheSettingAndLearnedVariants()
        {
            Host h = Game.New();
            // Learning Fish Stew is what removes its tag in the second check.
            StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase.cookingRecipes
                .First(r => r.createsItem.Equals(h.Items["Fish Stew"])).Learn();
            // A tag of "-" turns the tag off, so no entry carries one.
            Plugin.NewRecipeTag.Value = "-";
            h.Do("open cooking");
            Assert.Equal(new[] { "Bread", "Broth", "Fish Stew", "Grilled Fish", "Onion Soup" }, h.Entries());
            Plugin.NewRecipeTag.Value = "todo";
            // Turning craftable on and off forces the list to be rebuilt so the new tag text is
            // used.
            h.Do("craftable on");
            h.Do("craftable off");
            Assert.Equal(new[] { "Bread todo", "Broth todo", "Fish Stew", "Grilled Fish", "Onion Soup" }, h.Entries());
            // The tag is drawn at 70% size in a fixed colour after the name.
            Assert.EndsWith("Bread <size=70%><color=#FAA940>todo</color></size>",
                h.Station.recipeListItems.Select(li => li.productName.text).First(t => t.StartsWith("Bread")));
        }
    }

    public class PlaceRules
    {
        /// <summary>
        /// The grid is searched in inactive children too, so the column count is read even while
        /// hidden.
        /// </summary>
        private static int Columns(Host h) => h.Panel().GetComponentInChildren<GridLayoutGroup>(true).constraintCount;

        [Fact]
        public void FallbackEdgesWithoutDividerGridOrCanvas()
        {
            Host h = Game.New();
            // With no divider, no canvas and no visible service grid, the panel must fall back to
            // fixed edges.
            UnityEngine.Object.Destroy(h.Ui.RecipeMenusContainer.Find("Divider (2)").gameObject);
            UnityEngine.Object.Destroy(h.Canvas.GetComponent<Canvas>());
            h.Service.gameObject.SetActive(false);
            // Destroy only takes effect at the end of a frame, so one frame runs before the panel
            // is opened.
            EngineLoop.RunFrame();
            h.Do("open cooking");
            Assert.Equal(new Vector2(138f, 78f).ToString(), h.PanelRect().anchoredPosition.ToString());
            Assert.Equal(new Vector2(328f, 420f).ToString(), h.PanelRect().sizeDelta.ToString());
            Assert.Equal(5, Columns(h));
        }

        [Fact]
        public void WiderLeftSideTakesThePanelAndAnOversizedGridIsIgnored()
        {
            Host h = Game.New();
            var divider = (RectTransform) h.Ui.RecipeMenusContainer.Find("Divider (2)");
            // A 900-wide divider centred at x -150 spans -600 to 300, which become the panel's
            // outer edges.
            divider.anchoredPosition = new Vector2(-150f, 200f);
            divider.sizeDelta = new Vector2(900f, 2f);
            ((RectTransform) h.Service.transform).sizeDelta = new Vector2(500f, 220f);
            h.Do("open cooking");
            // Edges -600 to 300: with the grid ignored the middle stays -110 to 110.
            Assert.Equal(new Vector2(-600f, 185f).ToString(), h.PanelRect().anchoredPosition.ToString());
            Assert.Equal(new Vector2(462f, 470f).ToString(), h.PanelRect().sizeDelta.ToString());
            // The wider left side leaves room for 7 columns instead of the fallback's 5.
            Assert.Equal(7, Columns(h));
        }
    }

    public class PatchFallbacks
    {
        /// <summary>
        /// Redirects console output into a buffer while act runs and puts the old writer back in
        /// finally, even if act throws.
        /// </summary>
        private static string Log(Action act)
        {
            TextWriter was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); }
            finally { Console.SetOut(was); }
            return log.ToString();
        }

        [Fact]
        public void PanelFailureIsLoggedOnceAndLeavesTheList()
        {
            Host h = Game.New();
            // A service grid without a rect can't be measured.
            StaticInstance<UIManager>.Instance.ServiceStationGrid = new GameObject("Grid").AddComponent<ItemGrid>();
            // The menu is opened twice so that a failure logged on every open would show up as two
            // lines.
            string log = Log(() => { h.Do("open cooking"); h.Do("leave"); h.Do("open cooking"); });
            Assert.Single(log.Split('\n'), l => l.StartsWith("[Error  :Quick Cookbook] Cookbook panel failed"));
            // The failed panel is not shown, but the game's own list still holds all 5 recipes.
            Assert.Null(h.Panel());
            Assert.Equal(5, h.Entries().Length);
        }

        [Fact]
        public void FilterFailureFallsBackToTheGameFilterLoggedOnce()
        {
            Host h = Game.New();
            var tag = Plugin.NewRecipeTag;
            // A null tag setting makes the mod's filter fail; the setting is static, so finally
            // restores it for the other tests.
            Plugin.NewRecipeTag = null;
            try
            {
                h.Do("add bag 1 Fish");
                h.Do("add bag 1 Salt");
                // Clicking Uses runs the mod's filter, which fails and hands the list back to the
                // game's own filter.
                string log = Log(() => { h.Do("open cooking"); h.Do("click Uses"); });
                Assert.Single(log.Split('\n'), l => l.StartsWith("[Error  :Quick Cookbook] Recipe filter failed"));
                // The game's filter keeps only what the backpack cooks.
                Assert.Equal(new[] { "Grilled Fish" }, h.Entries());
            }
            finally { Plugin.NewRecipeTag = tag; }
        }
    }
}
