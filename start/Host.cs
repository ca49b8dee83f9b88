/*
 * The example host: does the game's part and the player's. It reads the items and recipes from
 * a text file, builds the scene as the game would (a screen-sized canvas with the backpack, the
 * service station grid and one crafting station's UI), loads the plug-in through the loader
 * stand-in, plays one action a line, runs a frame after each and prints what the screen shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using I2.Loc;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace QuickCookbook.Start
{
    /// <summary>
    /// Holds the whole example session. The constructor builds the scene and the recipe database
    /// once, and "open new" can later replace the station UI. Do is the single entry for player
    /// input: it routes each action to the station or to the plug-in's panel, runs one frame and
    /// renders the state as text through Screen. The open flag and hoveredCell carry state from one
    /// action to the next.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Returned for "help", and also whenever an action fails to parse, such as a missing word
        /// or a count that is not a number.
        /// </summary>
        private const string Help =
            "actions: open cooking|general [new] | leave | add|take bag|service <n> <item> | click <button> |\n" +
            "  pick|unpick|hover <item> | craftable on|off | cook <product> | language <name> | wait <seconds>";

        /// <summary>Every item named in the file, defined or not, by name.</summary>
        public readonly Dictionary<string, ItemId> Items = new Dictionary<string, ItemId>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Its InventoryUI component is the one the station is given, and BuildStationUi hangs the
        /// craft inventory under it.
        /// </summary>
        public readonly GameObject Canvas;
        public readonly CraftingStation Station;
        public readonly ItemGrid Bag, Service;
        public CraftInventory Ui { get; private set; }
        private readonly GameObject listItemPrefab;
        /// <summary>
        /// The cell that was last sent a pointer-enter, so the next hover can send it a
        /// pointer-exit first.
        /// </summary>
        private Transform hoveredCell;
        /// <summary>
        /// Set only by the open and leave actions. Screen lists the station's entries only while it
        /// is true, whatever the UI objects' own active state.
        /// </summary>
        private bool open;

        /// <summary>Loads every [BepInPlugin] class of the plug-in's assembly, as the loader does.</summary>
        public static void LoadPlugins() => Chainloader.Load(Assembly.Load("QuickCookbook"));

        /// <summary>
        /// The order matters: the managers and grids exist before any recipe is parsed, and the
        /// database is filled before the station is made. A malformed recipe line throws out of the
        /// constructor.
        /// </summary>
        public Host(string recipesPath)
        {
            Canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(InventoryUI));
            ((RectTransform) Canvas.transform).sizeDelta = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height);
            GameObject managers = new GameObject("Managers");
            managers.transform.SetParent(Canvas.transform, false);
            UIManager ui = managers.AddComponent<UIManager>();
            // The same database the station reads through AsyncAssetLoading's instance in
            // GetAvailableRecipes, so the recipes parsed below are the ones it lists.
            RecipeDatabase db = managers.AddComponent<AsyncAssetLoading>().recipeDatabase;
            managers.AddComponent<SoundBankUI>();
            // The chained assignment makes Bag and UIManager's PlayerBackpackGrid one grid, the
            // grid that the station's backpack checks and cooking use.
            ui.PlayerBackpackGrid = Bag = Grid("PlayerBackpackGrid", new Vector2(-700f, 0f), new Vector2(400f, 600f));
            // The service station grid stands in the middle of the station UI.
            ui.ServiceStationGrid = Service = Grid("ServiceStationGrid", Vector2.zero, new Vector2(220f, 220f));

            // A line reads "Product: qty Item, qty Item [flags]". For example, "Bread: 2 Flour, 1
            // Water [learned]" gives Bread from 2 Flour and 1 Water, learned, in the cooking list.
            // Each line needs a colon, and each ingredient needs a leading number.
            foreach (string raw in File.ReadAllLines(recipesPath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int colon = line.IndexOf(':'), bracket = line.IndexOf('[');
                // Flags are the text after the first '[' with trailing ']' removed, split on
                // single spaces. "uncraftable" clears canBeCrafted, "learned" learns the recipe,
                // and "general" files it under crafting instead of cooking.
                string[] flags = bracket < 0 ? new string[0] : line.Substring(bracket + 1).TrimEnd(']').Split(' ');
                var recipe = new RecipeData { createsItem = Item(line.Substring(0, colon)), canBeCrafted = !flags.Contains("uncraftable") };
                // With flags present, the ingredient text stops just before the '[' so the flags
                // are not read as an ingredient.
                foreach (string part in (bracket < 0 ? line.Substring(colon + 1) : line.Substring(colon + 1, bracket - colon - 1)).Split(','))
                {
                    // Splitting into at most two words lets item names hold spaces: "1 Olive Oil"
                    // gives quantity 1 of "Olive Oil".
                    string[] words = part.Trim().Split(new[] { ' ' }, 2);
                    recipe.itemsNeeded.Add(new ItemQuantity { quantity = int.Parse(words[0]), item = Item(words[1]) });
                }
                if (flags.Contains("learned")) recipe.Learn();
                (flags.Contains("general") ? db.craftingRecipes : db.cookingRecipes).Add(recipe);
            }

            // A template that the station instantiates once per list entry. Screen reads each
            // copy's ProductName text back.
            listItemPrefab = new GameObject("RecipeListItem", typeof(RectTransform));
            listItemPrefab.AddComponent<RecipeListItem>().productName = Text("ProductName", listItemPrefab.transform, "");
            Station = new GameObject("CraftingStation").AddComponent<CraftingStation>();
            Station.craftingType = CraftingType.Cooking;
            Station.inventoryUI = Canvas.GetComponent<InventoryUI>();
            BuildStationUi();
        }

        /// <summary>An item's id; a name starting with ? gets an id but no definition.</summary>
        private ItemId Item(string name)
        {
            // Ids are handed out from 1 in first-seen order, so no item gets 0, the value ItemId
            // treats as invalid. The leading '?' is dropped from the key, so "?Egg" and "Egg" are
            // one item. Only the first mention decides whether a definition is registered: if
            // "?Egg" comes before "Egg", the item stays undefined, and the station's list skips
            // recipes that make it.
            name = name.Trim();
            string key = name.TrimStart('?');
            if (Items.TryGetValue(key, out ItemId id)) return id;
            id = Items[key] = new ItemId(Items.Count + 1);
            if (!name.StartsWith("?"))
                AssetAccess.Register(new ItemDefinition { id = id, name = key, LocalizedDisplayName = key, artwork = new Sprite { name = key } });
            return id;
        }

        private ItemGrid Grid(string name, Vector2 position, Vector2 size)
        {
            RectTransform rt = Rect(name, Canvas.transform, position, size);
            return rt.gameObject.AddComponent<ItemGrid>();
        }

        /// <summary>
        /// SetParent with worldPositionStays false makes the position and size that follow relative
        /// to the parent.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
        {
            RectTransform rt = (RectTransform) new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// Every text is a 200 by 30 box centred on its parent, since only the text content matters
        /// here.
        /// </summary>
        private static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            TextMeshProUGUI t = Rect(name, parent, Vector2.zero, new Vector2(200f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        /// <summary>The station's craft inventory: a recipe menus container whose "Divider (2)"
        /// spans x -274 to 466 above the service grid, the recipe list and the variants.</summary>
        private void BuildStationUi()
        {
            // Zero size with anchors stretched from 0 to 1 makes the root fill the whole canvas.
            RectTransform root = Rect("CraftInventory", Canvas.transform, Vector2.zero, Vector2.zero);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            Ui = root.gameObject.AddComponent<CraftInventory>();
            RectTransform container = Ui.RecipeMenusContainer = Rect("RecipeMenusContainer", root, Vector2.zero, new Vector2(800f, 700f));
            Rect("Divider (2)", container, new Vector2(96f, 120f), new Vector2(740f, 2f));
            Ui.RecipeScrollViewContent = Rect("RecipeScrollViewContent", container, new Vector2(-300f, -100f), new Vector2(180f, 400f));
            Ui.RecipeVariantsContent = Rect("RecipeVariantsContent", container, new Vector2(0f, 200f), new Vector2(400f, 100f));
            Ui.FilterCraftableLabel = Text("FilterCraftableLabel", container, "Craftable");
            Ui.NothingFoundText = Text("NothingFoundText", container, "Nothing found");
            Ui.RecipeListItem = listItemPrefab;
            // The station and the InventoryUI both point at the UI just built, so after "open new"
            // they move to the fresh copy together.
            Station.inventoryUI.TransformCraftInventory = root;
            Station.craftInventory = Ui;
            // The UI starts hidden, and the station's UIOnEnter is what activates it.
            root.gameObject.SetActive(false);
        }

        /// <summary>Plays one action, runs a frame and returns a message, if any, and the screen.</summary>
        public string Do(string line)
        {
            // Empty entries are dropped, so extra spaces between words are harmless. rest(n)
            // rejoins the words from index n with single spaces: "add bag 2 Olive   Oil" gives
            // rest(3) = "Olive Oil".
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest(int from) => string.Join(" ", w.Skip(from));
            string message;
            // Only the action word is lowered. The other words keep their case, so "open General"
            // is read as cooking, because w[1] is compared exactly with "general".
            try { message = w.Length == 0 ? null : Act(w[0].ToLowerInvariant(), w, rest); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { message = Help; }
            // A frame runs even after a blank line or a failed action, so the screen shows
            // whatever the last frame settled.
            EngineLoop.RunFrame();
            return (message == null ? "" : message + "\n") + Screen();
        }

        private string Act(string action, string[] w, Func<int, string> rest)
        {
            switch (action)
            {
                case "open":
                    // "new" may stand anywhere in the line. Note that "open new" has w[1] ==
                    // "new", so it opens a cooking station.
                    if (w.Contains("new"))
                    {
                        Object.Destroy(Ui.gameObject);
                        BuildStationUi();
                    }
                    Station.craftingType = w[1] == "general" ? CraftingType.General : CraftingType.Cooking;
                    open = true;
                    Station.UIOnEnter();
                    return null;
                case "leave":
                    open = false;
                    Station.UIOnExit();
                    return null;
                case "add":
                case "take":
                    // Any word but "service" means the backpack. Item names are looked up
                    // case-insensitively and without the '?' marker used in the file.
                    ItemGrid grid = w[1] == "service" ? Service : Bag;
                    if (!Items.TryGetValue(rest(3), out ItemId id)) return "unknown item: " + rest(3);
                    int n = int.Parse(w[2]);
                    if (action == "add") grid.AddItem(id, n);
                    else if (!grid.RemoveItem(id, n)) return "not that many " + rest(3);
                    return null;
                case "click":
                    // A button is matched by its visible label with rich-text tags removed, not by
                    // its object name. Only elements reachable through active children of the
                    // shown panel count.
                    Transform button = OnPanel(t => t.name.StartsWith("Btn_") && Label(t).Equals(rest(1), StringComparison.OrdinalIgnoreCase));
                    if (button == null) return "no button " + rest(1);
                    button.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
                    return null;
                case "pick":
                case "unpick":
                case "hover":
                    Transform cell = OnPanel(t => t.name.Equals("Ing_" + rest(1), StringComparison.OrdinalIgnoreCase));
                    // A bare "hover" is allowed without a cell and means hover nothing. Every
                    // other case needs a cell named "Ing_" plus the item.
                    if (cell == null && !(action == "hover" && w.Length == 1)) return "no ingredient cell " + rest(1);
                    if (action != "hover")
                    {
                        // A pick sends a left click and an unpick a right click.
                        var button2 = action == "pick" ? PointerEventData.InputButton.Left : PointerEventData.InputButton.Right;
                        cell.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData { button = button2 });
                        return null;
                    }
                    // The previous cell gets its exit before the new one enters, so only one cell
                    // counts as hovered at a time.
                    if (hoveredCell) hoveredCell.GetComponent<IPointerExitHandler>().OnPointerExit(new PointerEventData());
                    hoveredCell = cell;
                    if (cell) cell.GetComponent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());
                    return null;
                case "craftable":
                    // Any word other than "on" turns the filter off.
                    Station.ToggleCraftable(w[1] == "on");
                    return null;
                case "cook":
                    if (!Items.TryGetValue(rest(1), out ItemId product)) return "unknown item: " + rest(1);
                    // The player chooses the product in the list, then quick-cooks its first variant.
                    Station.SetChosenProduct(product);
                    if (Station.variants.Count == 0) return rest(1) + " is not in the list";
                    Station.variants[0].CookItem();
                    return null;
                case "language":
                    LocalizationManager.CurrentLanguage = rest(1);
                    return null;
                case "wait":
                    var clock = Stopwatch.StartNew();
                    // The limit is parsed with the invariant culture, so "0.5" works under any
                    // locale. Zero or a negative number runs no extra frames, though Do still runs
                    // its own.
                    while (clock.Elapsed.TotalSeconds < float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture))
                    {
                        EngineLoop.RunFrame();
                        System.Threading.Thread.Sleep(15);
                    }
                    return null;
                case "help":
                    return Help;
                default:
                    return "unknown action: " + action + " (help lists them)";
            }
        }

        /// <summary>The plug-in's panel on the station UI, if one is showing.</summary>
        public Transform Panel() =>
            Ui.RecipeMenusContainer.Cast<Transform>().FirstOrDefault(t => t.name == "QuickCookbookPanel" && t.gameObject.activeInHierarchy);

        /// <summary>The first shown element of the panel that matches, or null.</summary>
        private Transform OnPanel(Func<Transform, bool> match)
        {
            Transform panel = Panel();
            // Null when no panel is showing, so every panel action then reports that nothing
            // matched.
            return panel == null ? null : Walk(panel).FirstOrDefault(match);
        }

        /// <summary>
        /// Depth first with each parent before its children. The start itself is always included,
        /// but only children active in their own right are entered, so a whole subtree under an
        /// inactive child is skipped. FirstOrDefault therefore finds the topmost, earliest match.
        /// </summary>
        private static IEnumerable<Transform> Walk(Transform t) =>
            new[] { t }.Concat(t.Cast<Transform>().Where(c => c.gameObject.activeSelf).SelectMany(Walk));

        /// <summary>
        /// Strips any angle-bracket tag: "&lt;b&gt;Bread&lt;/b&gt;" becomes "Bread".
        /// </summary>
        private static string Plain(string s) => Regex.Replace(s, "<[^>]+>", "");
        /// <summary>
        /// Takes the first text on the element or anywhere beneath it, including texts on inactive
        /// objects.
        /// </summary>
        private static string Label(Transform t) => Plain(t.GetComponentInChildren<TextMeshProUGUI>(true).text);

        /// <summary>The station's visible entries in order, then the panel: rows on one line,
        /// buttons on in [ ] and off in ( ), and the ingredient cells with their counts.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            // Driven by the host's open flag, not by whether the station UI is active.
            if (!open) sb.AppendLine("station: closed");
            else
            {
                sb.AppendLine($"station: {Station.craftingType}, craftable filter {(Station.ShowCraftable ? "on" : "off")}");
                // Entries print in child order. Those hidden by the craftable filter are not
                // active, so they are skipped.
                foreach (Transform entry in Ui.RecipeScrollViewContent)
                    if (entry.gameObject.activeSelf) sb.AppendLine("  " + Plain(entry.GetComponent<RecipeListItem>().productName.text));
                if (Ui.NothingFoundText.gameObject.activeSelf) sb.AppendLine("  (nothing found)");
            }

            // The panel section prints whether or not the station is open, since the plug-in's
            // panel decides for itself when it shows.
            Transform panel = Panel();
            if (panel == null) return sb.Append("panel: closed").ToString();
            sb.AppendLine("panel:");
            // Only direct children named Row, Picker or Text produce output. Any other child, or
            // one that renders to an empty string, prints nothing.
            foreach (Transform part in panel)
            {
                if (!part.gameObject.activeSelf) continue;
                IEnumerable<Transform> shown = part.Cast<Transform>().Where(c => c.gameObject.activeSelf);
                string text = part.name switch
                {
                    "Row" => string.Join("  ", shown.Select(Show).Where(s => s.Length > 0)),
                    "Picker" => "cells: " + string.Join(", ", Walk(part).Where(t => t.name.StartsWith("Ing_")).Select(Show)),
                    "Text" => Show(part),
                    _ => "",
                };
                if (text.Length > 0) sb.Append("  ").AppendLine(text);
            }
            // Trimming drops the newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        private static string Show(Transform t)
        {
            // Full opacity marks a button as on. A button whose image alpha is 0.5 prints as
            // "(Label)", and one at 1 prints as "[Label]".
            if (t.name.StartsWith("Btn_"))
                return t.GetComponent<Image>().color.a >= 1f ? $"[{Label(t)}]" : $"({Label(t)})";
            if (t.name.StartsWith("Ing_"))
                return Label(t).Length > 0 ? $"{t.name.Substring(4)} x{Label(t)}" : t.name.Substring(4);
            // Any other element prints its own text without tags, or nothing when it has no text
            // component.
            return Plain(t.GetComponent<TextMeshProUGUI>()?.text ?? "");
        }
    }
}
