/*
 * Declares the ingredient Source used by the filter, either the backpack or hand-picked items, the
 * Level grades of cookability, and the plugin id, name and version constants used by the BepInEx
 * attribute.
 */
namespace QuickCookbook
{
    /// <summary>Where to look for the ingredients the filter applies to.</summary>
    internal enum Source { Inventory, Picked }

    /// <summary>How cookable a recipe currently is.</summary>
    internal enum Level { Ready, Almost, Uses }

    internal static class PluginInfo
    {
        public const string Guid = "meltetec.sulfur.quickcookbook";
        public const string Name = "Quick Cookbook";
        public const string Version = "0.2.1";
    }
}
