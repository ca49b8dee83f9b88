/*
 * One test for each job of shared/JOBS.md, driven through the start as a player drives it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using QuickCookbook.Start;
using UnityEngine;
using Xunit;

namespace QuickCookbook.Tests
{
    /// <summary>
    /// Each fact except the config one shares this process's single plug-in load through Game.New.
    /// Game.New also turns off test parallelism, so the shared static settings are not raced.
    /// </summary>
    public class JobTests
    {
        private static string RunStart(string dir, string input)
        {
            // A separate dotnet process loads the plug-in from scratch in dir. That is the only
            // way to see a fresh config written and read, because in-process tests load the
            // plug-in once.
            var info = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location)
            {
                WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using Process p = Process.Start(info);
            p.StandardInput.Write(input);
            // Closing stdin gives the start end of input, so it exits after the last command
            // instead of waiting for more.
            p.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall the
            // child while the parent waits for it.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void LoadWritesTheConfigAndReadsEditedValuesBack()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string first = RunStart(dir, "open cooking\n");
            Assert.Contains("[Info   :Quick Cookbook] Quick Cookbook 0.2.1 loaded", first);
            Assert.Contains("Bread new", first);
            string cfg = Path.Combine(dir, "BepInEx", "config", "meltetec.sulfur.quickcookbook.cfg");
            string written = File.ReadAllText(cfg);
            foreach (string entry in new[] { "ShowUnlearnedRecipes = true", "LearnOnQuickCook = true", "UnlearnedTag = ",
                                             "OffsetX = 0", "OffsetY = 0", "DumpCraftUiOnce = false" })
                Assert.Contains(entry, written);

            // The default tag is empty, so "UnlearnedTag = " is followed by the line end.
            // Replacing it gives "UnlearnedTag = fresh", and the second run must show that tag in
            // place of the default "new".
            File.WriteAllText(cfg, written.Replace("UnlearnedTag = ", "UnlearnedTag = fresh"));
            Assert.Contains("Bread fresh", RunStart(dir, "open cooking\n"));
        }

        [Fact]
        public void CookingStationListsEveryUsableRecipeOncePerProduct()
        {
            Host h = Game.New();
            h.Do("open cooking");
            // Burnt Toast can't be crafted and Dragon Omelette names a missing item.
            Assert.Equal(new[] { "Bread new", "Broth new", "Fish Stew new", "Grilled Fish", "Onion Soup" }, h.Entries());
            // Fish Stew has two recipes but appears as one entry: both are kept under the one
            // product.
            Assert.Equal(2, h.Station.recipesByProduct[h.Items["Fish Stew"]].Count);

            h.Do("open general");
            Assert.Equal(new[] { "Rope" }, h.Entries());
            // With unlearned recipes hidden, only the entries shown without a tag remain.
            Plugin.ShowUnlearned.Value = false;
            h.Do("open cooking");
            Assert.Equal(new[] { "Grilled Fish", "Onion Soup" }, h.Entries());
        }

        [Fact]
        public void FilterRanksByLevelThenName()
        {
            Host h = Game.New();
            h.Do("add bag 1 Fish");
            h.Do("add bag 1 Salt");
            h.Do("add service 1 Water");
            h.Do("open cooking");
            h.Do("craftable on");
            Assert.Equal(new[] { "Grilled Fish" }, h.Entries());
            // Switching from craftable-only to ranking by what is missing brings back entries that
            // can't yet be cooked.
            h.Do("click 1 missing");
            // Fish Stew's second variant lacks one Broth (99); Bread and Onion Soup lack two of one
            // item (199) and go by name; Broth lacks two kinds.
            Assert.Equal(new[] { "Grilled Fish", "Fish Stew new", "Bread new", "Onion Soup" }, h.Entries());
            Assert.Contains("COOKBOOK  4 recipes", h.Screen());

            // After the quick cook, the station shows Grilled Fish with its single variant, which
            // no longer counts as cookable.
            h.Do("cook Grilled Fish");
            Assert.Equal(h.Items["Grilled Fish"], h.Station.lastShownProduct);
            Assert.Single(h.Station.variants);
            Assert.False(h.Station.variants[0].canCook);
        }

        [Fact]
        public void PanelOpensBesideTheServiceGridAndClosesOnLeave()
        {
            Host h = Game.New();
            h.Do("open cooking");
            // With both offsets at zero, the panel sits at (138, 105) with size 328 by 470.
            // Vector2's two-decimal ToString is compared to avoid float equality on each axis.
            Assert.Equal(new Vector2(138f, 105f).ToString(), h.PanelRect().anchoredPosition.ToString());
            Assert.Equal(new Vector2(328f, 470f).ToString(), h.PanelRect().sizeDelta.ToString());
            Assert.Contains("panel: closed", h.Do("leave"));
            h.Do("open cooking");
            Assert.Contains("panel: closed", h.Do("open general"));

            h.Do("open cooking");
            Transform old = h.Panel();
            // A stray object with the panel's own name is put into RecipeMenusContainer. Reopening
            // must destroy it along with the old panel, which compares equal to null once
            // destroyed, and leave a single panel there.
            var stray = new GameObject("QuickCookbookPanel", typeof(RectTransform));
            h.Do("open cooking new");
            stray.transform.SetParent(h.Ui.RecipeMenusContainer, false);
            h.Do("open cooking");
            Assert.True(old == null && stray == null);
            Assert.Equal(h.Ui.RecipeMenusContainer, h.Panel().parent);
        }

        [Fact]
        public void PanelControlsSetSourceLevelAndPicks()
        {
            Host h = Game.New();
            h.Do("add bag 2 Onion");
            h.Do("open cooking");
            Assert.Contains("(Backpack)  [Picked]", h.Do("click Picked"));
            Assert.Contains("[Backpack]  (Picked)", h.Do("click Backpack"));
            string ready = h.Do("click Ready");
            Assert.True(h.Station.ShowCraftable);
            Assert.Contains("(All)  [Ready]", ready);
            h.Do("click Uses");
            h.Do("click All");
            Assert.False(h.Station.ShowCraftable);

            // Picking switches the source to Picked. The picked item then leads the cells with its
            // count, and the other ingredients follow without one.
            string picked = h.Do("pick Water");
            Assert.Contains("(Backpack)  [Picked]", picked);
            Assert.Contains("cells: Water x1, Onion, Bone", picked);
            Assert.Contains("(Clear picked)", picked);
            Assert.Equal(new[] { "Bread new", "Broth new", "Onion Soup", "Fish Stew new" }, h.Entries());
            Assert.Contains("Onion  bag 2 · picked 0", h.Do("hover Onion"));
            h.Do("hover");
            // Water is now picked twice, so one unpick leaves "Water x1".
            h.Do("pick Water");
            Assert.Contains("Water x1", h.Do("unpick Water"));
            string cleared = h.Do("click Clear picked");
            Assert.DoesNotContain("Clear picked", cleared);
            Assert.Contains("Pick ingredients: left-click +1, right-click -1.", cleared);
        }

        [Fact]
        public void BackpackChangeRecountsOnTheNextFrameAndPanelReplaces()
        {
            Host h = Game.New();
            h.Do("open cooking");
            h.Do("craftable on");
            // Adding straight to the bag bypasses Do, so the list is not recounted until the next
            // frame runs. Until then, craftable-only shows nothing.
            h.Bag.AddItem(h.Items["Fish"], 1);
            h.Bag.AddItem(h.Items["Salt"], 1);
            Assert.Equal(new[] { "(nothing found)" }, h.Entries());
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Grilled Fish" }, h.Entries());

            h.Do("open cooking");
            Plugin.PanelOffsetX.Value = 10f;
            // The new offset takes effect only on the 29th frame. After 28 frames x is still 138,
            // which is 148 less the new 10, and after one more frame it is 148.
            for (int i = 0; i < 28; i++) EngineLoop.RunFrame();
            Assert.Equal(148f - 10f, h.PanelRect().anchoredPosition.x);
            EngineLoop.RunFrame();
            Assert.Equal(148f, h.PanelRect().anchoredPosition.x);
        }

        [Fact]
        public void QuickCookTeachesOnlyWithIngredientsAndTheOption()
        {
            Host h = Game.New();
            h.Do("open cooking");
            h.Do("add bag 1 Bone");
            h.Do("add bag 2 Water");
            // Bread can't be cooked from Bone and Water, so it stays unlearned. Broth can, and it
            // gives one Broth and drops its "new" tag.
            h.Do("cook Bread");
            h.Do("cook Broth");
            Assert.Equal(1, h.Bag.ItemCount(h.Items["Broth"]));
            Assert.Contains("Broth", h.Entries());
            h.Do("open cooking");
            Assert.Equal(new[] { "Bread new", "Broth", "Fish Stew new", "Grilled Fish", "Onion Soup" }, h.Entries());

            // With learning off, a successful Bread cook still adds one Bread but leaves the
            // recipe marked new.
            Plugin.LearnOnQuickCook.Value = false;
            h.Do("add bag 2 Flour");
            h.Do("add bag 1 Water");
            h.Do("cook Bread");
            Assert.Equal(1, h.Bag.ItemCount(h.Items["Bread"]));
            Assert.Contains("Bread new", h.Do("open cooking"));
        }

        [Fact]
        public void FrenchStringsAndIngredientOrderFollowTheLanguage()
        {
            Host h = Game.New();
            h.Do("open cooking");
            // Bone's French name is set to "Os", so in French it sorts between Onion and Salt
            // rather than first. The cell still shows "Bone".
            AssetAccess.GetAsset(h.Items["Bone"]).LocalizedDisplayName = "Os";
            h.Do("language French");
            // Opening a new station rebuilds the panel, so the French header, source labels and
            // default tag appear.
            string screen = h.Do("open cooking new");
            Assert.Contains("RECETTES  5 recettes", screen);
            Assert.Contains("[Sac]  (Choisis)", screen);
            Assert.Contains("Bread nouveau", screen);
            Assert.Contains("cells: Broth, Fish, Flour, Onion, Bone, Salt, Water", screen);
        }

        [Fact]
        public void FirstCookingOpeningDumpsTheUiOnce()
        {
            Host h = Game.New();
            // Game.New does not reset DumpUi, so this test switches it on itself and turns it off
            // again before its last assert.
            Plugin.DumpUi.Value = true;
            string dir = Path.Combine(Game.Root, "QuickCookbook-dump");
            h.Do("open cooking");
            h.Do("wait 1");
            string text = File.ReadAllText(Path.Combine(dir, "craft-ui.txt"));
            Assert.Contains("== Path to root ==\nCraftInventory", text);
            Assert.Contains("    sibling: ServiceStationGrid", text);
            Assert.Contains("== Craft inventory subtree ==", text);
            Assert.Contains("    QuickCookbookPanel rect=(328x470)", text);
            // Only the four-byte PNG signature is checked; the picture itself is blank.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(dir, "craft-ui.png")).Take(4));

            Directory.Delete(dir, true);
            // With the dump folder deleted, a second cooking opening must not recreate it, because
            // the dump is made only once per process.
            h.Do("open cooking new");
            h.Do("wait 1");
            Plugin.DumpUi.Value = false;
            Assert.False(Directory.Exists(dir));
        }
    }
}
