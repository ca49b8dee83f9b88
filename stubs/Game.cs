/*
 * Stand-in for the game the plug-in is loaded into (PerfectRandom.Sulfur): items, grids, recipes
 * and the crafting station with its recipe list, doing what their names say. The game is not
 * rebuilt; the example host fills these with the items and recipes it loads. The methods the
 * plug-in patches are kept from inlining, so Harmony's patches reach every caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Gameplay;
using TMPro;
using UnityEngine;

namespace PerfectRandom.Sulfur.Core
{
    /// <summary>A singleton behaviour: the last one to wake is the instance.</summary>
    public class StaticInstance<T> : MonoBehaviour where T : StaticInstance<T>
    {
        public static T Instance { get; private set; }
        protected virtual void Awake() => Instance = (T) this;
    }

    public static class SulfurConstants
    {
        public static readonly Color COLOR_SulfurYellow = new Color(0.98f, 0.8f, 0.28f, 1f);
    }

    public static class AssetAccess
    {
        private static readonly Dictionary<ItemId, ItemDefinition> Assets = new Dictionary<ItemId, ItemDefinition>();

        public static void Register(ItemDefinition definition) => Assets[definition.id] = definition;

        /// <summary>Null for an id with no definition.</summary>
        public static ItemDefinition GetAsset(ItemId id) => Assets.TryGetValue(id, out ItemDefinition d) ? d : null;
    }

    public class RecipeDatabase
    {
        public readonly List<RecipeData> cookingRecipes = new List<RecipeData>();
        public readonly List<RecipeData> craftingRecipes = new List<RecipeData>();
    }

    public class AsyncAssetLoading : StaticInstance<AsyncAssetLoading>
    {
        public readonly RecipeDatabase recipeDatabase = new RecipeDatabase();
    }
}

namespace PerfectRandom.Sulfur.Core.Items
{
    public readonly struct ItemId : IEquatable<ItemId>
    {
        public readonly int value;
        public ItemId(int value) => this.value = value;

        public static ItemId None => default;
        public bool IsValid => value != 0;

        public bool Equals(ItemId other) => value == other.value;
        public override bool Equals(object obj) => obj is ItemId other && Equals(other);
        public override int GetHashCode() => value;
    }

    public class ItemDefinition : UnityEngine.Object
    {
        public ItemId id;
        public string LocalizedDisplayName;
        public Sprite artwork;
    }

    public struct ItemQuantity
    {
        public ItemId item;
        public int quantity;
    }

    public class RecipeData
    {
        public bool canBeCrafted = true;
        public List<ItemQuantity> itemsNeeded = new List<ItemQuantity>();
        public ItemId createsItem;
        private bool learned;

        public bool IsLearned => learned;
        public void Learn() => learned = true;
    }

    public class ItemGrid : MonoBehaviour
    {
        private readonly Dictionary<ItemId, int> contents = new Dictionary<ItemId, int>();

        public event Action onContentsChanged;

        public int ItemCount(ItemId id) => contents.TryGetValue(id, out int n) ? n : 0;

        public void AddItem(ItemId id, int count)
        {
            contents[id] = ItemCount(id) + count;
            onContentsChanged?.Invoke();
        }

        /// <summary>False, and nothing taken, when the grid holds fewer than count.</summary>
        public bool RemoveItem(ItemId id, int count)
        {
            int left = ItemCount(id) - count;
            if (left < 0) return false;
            if (left == 0) contents.Remove(id);
            else contents[id] = left;
            onContentsChanged?.Invoke();
            return true;
        }
    }
}

namespace PerfectRandom.Sulfur.Core.UI
{
    public class UIManager : StaticInstance<UIManager>
    {
        public ItemGrid PlayerBackpackGrid;
        public ItemGrid ServiceStationGrid;
    }

    public enum UISounds { UI__SelectorClick_01 }

    public class SoundBankUI : StaticInstance<SoundBankUI>
    {
        /// <summary>There is no sound device: nothing plays.</summary>
        public void PlayClip(UISounds clip) { }
    }
}

namespace PerfectRandom.Sulfur.Gameplay
{
    public enum CraftingType { General, Cooking }

    public class InventoryUI : MonoBehaviour
    {
        public Transform TransformCraftInventory;
    }

    public class CraftInventory : MonoBehaviour
    {
        public RectTransform RecipeMenusContainer;
        public RectTransform RecipeScrollViewContent;
        public RectTransform RecipeVariantsContent;
        public GameObject RecipeListItem;
        public TextMeshProUGUI FilterCraftableLabel;
        public TextMeshProUGUI NothingFoundText;
    }

    public class RecipeListItem : MonoBehaviour
    {
        public TextMeshProUGUI productName;
        public ItemDefinition Product { get; private set; }

        public void SetToProduct(ItemDefinition product, CraftingStation station)
        {
            Product = product;
            productName.text = product.LocalizedDisplayName;
        }

        public void Hide() => gameObject.SetActive(false);
        public void Show() => gameObject.SetActive(true);
    }

    public class RecipeListItemVariant : MonoBehaviour
    {
        public RecipeData thisRecipe;
        public CraftingStation myStation;
        public bool canCook;

        /// <summary>Every ingredient is in the backpack in the quantity needed.</summary>
        public bool HasIngredients => CraftingStation.InBackpack(thisRecipe);

        public void UpdateCanCook() => canCook = HasIngredients;

        /// <summary>Takes the ingredients from the backpack, puts the product in and recounts the
        /// list; does nothing when an ingredient is missing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CookItem()
        {
            if (!HasIngredients) return;
            ItemGrid bag = StaticInstance<UIManager>.Instance.PlayerBackpackGrid;
            foreach (ItemQuantity ing in thisRecipe.itemsNeeded) bag.RemoveItem(ing.item, ing.quantity);
            bag.AddItem(thisRecipe.createsItem, 1);
            myStation.UpdateVariantsCookableStatus(true);
        }
    }

    public class CraftingStation : MonoBehaviour
    {
        public CraftingType craftingType;
        public CraftInventory craftInventory;
        public InventoryUI inventoryUI;
        public bool ShowCraftable;
        public ItemId lastShownProduct;
        public readonly Dictionary<ItemId, List<RecipeData>> recipesByProduct = new Dictionary<ItemId, List<RecipeData>>();
        public readonly List<RecipeListItem> recipeListItems = new List<RecipeListItem>();
        public readonly List<RecipeListItemVariant> variants = new List<RecipeListItemVariant>();

        internal static bool InBackpack(RecipeData recipe)
        {
            ItemGrid bag = StaticInstance<UIManager>.Instance.PlayerBackpackGrid;
            return recipe.itemsNeeded.TrueForAll(ing => bag.ItemCount(ing.item) >= ing.quantity);
        }

        public List<RecipeData> GetAvailableRecipes()
        {
            RecipeDatabase db = StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase;
            return craftingType == CraftingType.General ? db.craftingRecipes : db.cookingRecipes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UIOnEnter()
        {
            craftInventory.gameObject.SetActive(true);
            PopulateRecipesMenu();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UIOnExit() => craftInventory.gameObject.SetActive(false);

        /// <summary>The game's own list: one entry per product of the learned recipes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateRecipesMenu()
        {
            foreach (Transform old in craftInventory.RecipeScrollViewContent) Destroy(old.gameObject);
            recipesByProduct.Clear();
            recipeListItems.Clear();
            foreach (RecipeData r in GetAvailableRecipes())
            {
                if (!r.IsLearned || !r.canBeCrafted || AssetAccess.GetAsset(r.createsItem) == null) continue;
                if (!recipesByProduct.TryGetValue(r.createsItem, out List<RecipeData> list))
                    recipesByProduct[r.createsItem] = list = new List<RecipeData>();
                list.Add(r);
            }
            foreach (ItemId product in recipesByProduct.Keys)
            {
                RecipeListItem li = Instantiate(craftInventory.RecipeListItem, craftInventory.RecipeScrollViewContent)
                    .GetComponent<RecipeListItem>();
                li.SetToProduct(AssetAccess.GetAsset(product), this);
                recipeListItems.Add(li);
            }
            SetChosenProduct(lastShownProduct);
            craftInventory.RecipeMenusContainer.gameObject.SetActive(true);
            ToggleCraftable(ShowCraftable);
        }

        /// <summary>The craftable filter: on shows only what the backpack can cook.</summary>
        public void ToggleCraftable(bool on)
        {
            ShowCraftable = on;
            UpdateVariantsCookableStatus(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateVariantsCookableStatus(bool afterCrafting)
        {
            foreach (RecipeListItem li in recipeListItems)
            {
                if (li == null) continue;
                if (!ShowCraftable || recipesByProduct[li.Product.id].Exists(InBackpack)) li.Show();
                else li.Hide();
            }
            foreach (RecipeListItemVariant v in variants) v.UpdateCanCook();
            if (afterCrafting) SetLastChosenProduct();
            UpdateNothingFoundText();
        }

        /// <summary>Shows one variant per recipe of the product; an unknown product shows none.</summary>
        public void SetChosenProduct(ItemId product)
        {
            lastShownProduct = product;
            foreach (RecipeListItemVariant v in variants) Destroy(v.gameObject);
            variants.Clear();
            if (!recipesByProduct.TryGetValue(product, out List<RecipeData> recipes)) return;
            foreach (RecipeData r in recipes)
            {
                var go = new GameObject("Variant", typeof(RectTransform));
                go.transform.SetParent(craftInventory.RecipeVariantsContent, false);
                RecipeListItemVariant v = go.AddComponent<RecipeListItemVariant>();
                v.thisRecipe = r;
                v.myStation = this;
                v.UpdateCanCook();
                variants.Add(v);
            }
        }

        public void SetLastChosenProduct() => SetChosenProduct(lastShownProduct);

        public void UpdateNothingFoundText() =>
            craftInventory.NothingFoundText.gameObject.SetActive(!recipeListItems.Exists(li => li != null && li.gameObject.activeSelf));

        /// <summary>The game lines its column headers up with the list; this stand-in has no headers.</summary>
        public void SyncHeaders() { }
    }
}
