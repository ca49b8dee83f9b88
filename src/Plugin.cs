/*
 * The BepInEx entry point. Awake stores the logger, binds six config entries that other classes
 * read through these static fields, and then applies every Harmony patch in the assembly. Log and
 * the entries are assigned before PatchAll, so the patch bodies that read them do not find them
 * unset once the patches are in place.
 */
using HarmonyLib;

namespace QuickCookbook
{
    [BepInEx.BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
    public class Plugin : BepInEx.BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Log;

        internal static BepInEx.Configuration.ConfigEntry<bool> ShowUnlearned;
        internal static BepInEx.Configuration.ConfigEntry<bool> LearnOnQuickCook;
        /// <summary>
        /// Read by the unlearned-tag code: an empty value falls back to the localized "new", and
        /// "-" turns the tag off.
        /// </summary>
        internal static BepInEx.Configuration.ConfigEntry<string> NewRecipeTag;
        internal static BepInEx.Configuration.ConfigEntry<float> PanelOffsetX;
        internal static BepInEx.Configuration.ConfigEntry<float> PanelOffsetY;
        /// <summary>
        /// Checked each time a cooking station opens, but the dump itself runs at most once per
        /// session.
        /// </summary>
        internal static BepInEx.Configuration.ConfigEntry<bool> DumpUi;

        private void Awake()
        {
            Log = Logger;
            ShowUnlearned = Config.Bind("Recipes", "ShowUnlearnedRecipes", true,
                "List every cooking recipe in the station, not only the ones you have learned " +
                "(like the external Interactive Cookbook).");
            LearnOnQuickCook = Config.Bind("Recipes", "LearnOnQuickCook", true,
                "Cooking an unlearned recipe from the list teaches it, exactly like cooking it by hand in the grid does.");
            NewRecipeTag = Config.Bind("Recipes", "UnlearnedTag", "",
                "Small tag shown next to recipes you have not learned yet. Empty = default " +
                "(\"new\", follows the game language), \"-\" = no tag.");
            PanelOffsetX = Config.Bind("Panel", "OffsetX", 0f,
                "Extra horizontal offset of the cookbook panel (it sits right of the cooking grid by default).");
            PanelOffsetY = Config.Bind("Panel", "OffsetY", 0f,
                "Extra vertical offset of the cookbook panel.");
            DumpUi = Config.Bind("Debug", "DumpCraftUiOnce", false,
                "Write the cooking UI hierarchy and a screenshot to BepInEx/QuickCookbook-dump the first time a station opens.");

            // The ingredient order follows the localized names, so a language change resorts it.
            I2.Loc.LocalizationManager.OnLocalizeEvent += Cookbook.InvalidateLocalization;

            // PatchAll scans the whole assembly for [HarmonyPatch] classes, which covers both the
            // station patches and the quick-cook patch.
            new Harmony(PluginInfo.Guid).PatchAll(typeof(Plugin).Assembly);
            Log.LogInfo($"{PluginInfo.Name} {PluginInfo.Version} loaded");
        }
    }
}
