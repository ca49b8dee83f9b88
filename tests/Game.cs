/*
 * Starts the game for a test the way the start does: the plug-in is loaded once per process, as
 * the loader does, and each test gets a new scene from the start's recipes.txt, with the
 * plug-in's settings and state back at their defaults and the game in English.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using I2.Loc;
using QuickCookbook.Start;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickCookbook.Tests
{
    internal static class Game
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "quickcookbook-tests-" + Environment.ProcessId);
        private static Host current;

        public static Host New()
        {
            if (current == null)
            {
                Paths.BepInExRootPath = Root;
                Host.LoadPlugins();
            }
            else
            {
                CookbookPanel.Close();
                UnityEngine.Object.Destroy(current.Canvas);
                UnityEngine.Object.Destroy(current.Station.gameObject);
            }
            LocalizationManager.CurrentLanguage = "English";
            Cookbook.Source = Source.Inventory;
            Cookbook.Level = Level.Ready;
            Cookbook.Picked.Clear();
            Plugin.ShowUnlearned.Value = Plugin.LearnOnQuickCook.Value = true;
            Plugin.NewRecipeTag.Value = "";
            Plugin.PanelOffsetX.Value = Plugin.PanelOffsetY.Value = 0f;
            current = new Host(Path.Combine(AppContext.BaseDirectory, "recipes.txt"));
            EngineLoop.RunFrame();
            return current;
        }

        /// <summary>The station's visible entries, as the start prints them.</summary>
        public static string[] Entries(this Host host) =>
            host.Screen().Split('\n').TakeWhile(l => !l.StartsWith("panel")).Skip(1).Select(l => l.Trim()).ToArray();

        public static RectTransform PanelRect(this Host host) => (RectTransform) host.Panel();
    }
}
