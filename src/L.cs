/*
 * A table of UI strings keyed by short ids, each holding English and French text. Get returns the
 * French text when the game's current I2 language name begins with "French" or "Fran", and the
 * English text otherwise. An unknown key comes back as the key itself, so a missing entry shows
 * its id instead of throwing. Format runs string.Format over the chosen text, so Format("count",
 * 12) gives "12 recipes" in English.
 */
using System.Collections.Generic;
using I2.Loc;

namespace QuickCookbook
{
    /// <summary>Tiny bilingual table: English first, French takes over whenever the game
    /// itself runs in French.</summary>
    internal static class L
    {
        private static readonly Dictionary<string, (string En, string Fr)> Strings = new()
        {
            ["title"] = ("COOKBOOK", "RECETTES"),
            ["src.bag"] = ("Backpack", "Sac"),
            ["src.picked"] = ("Picked", "Choisis"),
            ["lbl.source"] = ("Ingredients", "Ingrédients"),
            ["lbl.show"] = ("Show", "Afficher"),
            ["lvl.all"] = ("All", "Toutes"),
            ["count"] = ("{0} recipes", "{0} recettes"),
            ["hover.counts"] = ("bag {0} · picked {1}", "sac {0} · choisis {1}"),
            ["lvl.ready"] = ("Ready", "Prêtes"),
            ["lvl.almost"] = ("1 missing", "1 manquant"),
            ["lvl.uses"] = ("Uses", "Utilise"),
            ["clear"] = ("Clear picked", "Vider la sélection"),
            ["hint.bag"] = ("Using your backpack. Click an ingredient to pick by hand.",
                            "Ingrédients du sac. Clique un ingrédient pour choisir à la main."),
            ["hint.empty"] = ("Pick ingredients: left-click +1, right-click -1.",
                              "Choisis des ingrédients : clic gauche +1, clic droit -1."),
            ["hint.picked"] = ("Hand-picked ingredients. Recipes you can really cook stay bright.",
                               "Ingrédients choisis. Les recettes vraiment cuisinables restent claires."),
            ["tag.new"] = ("new", "nouveau"),
        };

        private static bool French
        {
            get
            {
                // A null language name is treated as empty, which selects English.
                string lang = LocalizationManager.CurrentLanguage ?? "";
                return lang.StartsWith("French") || lang.StartsWith("Fran");
            }
        }

        /// <summary>
        /// A null French entry also falls back to English.
        /// </summary>
        public static string Get(string key) =>
            Strings.TryGetValue(key, out (string En, string Fr) t) ? (French && t.Fr != null ? t.Fr : t.En) : key;

        public static string Format(string key, params object[] args) => string.Format(Get(key), args);
    }
}
