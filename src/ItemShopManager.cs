/*
 * Holds the runtime list of shop items and serves it to an EnhancedScroller as its delegate. On
 * each enable the list is rebuilt from the inspector list ShopItems and the scroller is reloaded
 * at the top. The scroller then calls GetNumberOfCells, GetCellViewSize and GetCellView to draw
 * it. SelectItem deselects the other items and buys a locked item through BuyItem, which spends
 * EzDataManager currency and saves locally. Lookup, lock and unlock methods match items by exact
 * name or by list position.
 */
using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using System;
using DoozyUI;
using Ez.DataManager;

public class ItemShopManager : MonoBehaviour, IEnhancedScrollerDelegate
{

    /// <summary>
    /// Serializable so ShopItems can be edited in the inspector; a new entry starts locked,
    /// unselected and priced at 10.
    /// </summary>
    [Serializable]
    public class Data
    {
        public string itemName = string.Empty;
        public int itemId;
        public Sprite itemIcon;
        public int itemValue = 10;
        public bool isLocked = true;
        public bool isSelected;
    }

    public const string ITEM_SHOP_BUTTON_EVENT_PREFIX = "BuyItem_";
    public bool debug;
    public EnhancedScroller Scroller;
    public EnhancedScrollerCellView ItemCellViewPrefab;
    public float CellViewHeight = 96f;
    /// <summary>
    /// Inspector-defined source list; LoadDefaultShopItems copies each entry into ItemShopData as a
    /// new Data object, so runtime lock and selection changes never write back here.
    /// </summary>
    public List<Data> ShopItems = new List<Data>();
    /// <summary>
    /// Runtime list that every lookup, purchase and scroller callback reads; an item's index here
    /// is also its cell's data index.
    /// </summary>
    private SmallList<Data> ItemShopData = new SmallList<Data>();

    /// <summary>
    /// Rebuilding on every enable resets lock and selection state to the values in ShopItems.
    /// </summary>
    private void OnEnable()
    {
        LoadDefaultShopItems();
        Scroller.Delegate = this;
    }
    /// <summary>
    /// Empties the list in place, or recreates it if it is null; the scroller is not reloaded here.
    /// </summary>
    public void ResetItemShopData()
    {
        if (ItemShopData == null)
        {
            ItemShopData = new SmallList<Data>();
        }
        else
        {
            ItemShopData.Clear();
        }
    }
    /// <summary>
    /// Rejects names that are empty or only whitespace, such as "  ", and null icons, logging only
    /// when debug is on. No duplicate check is made, so a repeated name adds a second entry that
    /// the name lookups never reach.
    /// </summary>
    public void AddItem(string itemName, int itemId, Sprite icon, int value, bool locked = true, bool selected = false)
    {
        if (ItemShopData == null)
        {
            ItemShopData = new SmallList<Data>();
        }
        if (string.IsNullOrEmpty(itemName.Trim()))
        {
            if (debug)
            {
                Debug.Log("Unable to add a new shop item because the itemName provided was empty.");
            }
            return;
        }
        if (icon == null)
        {
            if (debug)
            {
                Debug.Log("Unable to add a new shop item because the icon sprite provided was null.");
            }
            return;
        }
        ItemShopData.Add(new Data { itemName = itemName, itemId = itemId, itemIcon = icon, itemValue = value, isLocked = locked, isSelected = selected });
    }
    /// <summary>
    /// The fields are passed on one by one, so the stored entry is a new object and later changes
    /// to shopItem do not reach the list.
    /// </summary>
    public void AddItem(Data shopItem)
    {
        if (shopItem == null)
        {
            if (debug)
            {
                Debug.Log("Unable to add a new item to the shop because the shopItem provided is null.");
            }
            return;
        }
        AddItem(shopItem.itemName, shopItem.itemId, shopItem.itemIcon, shopItem.itemValue, shopItem.isLocked, shopItem.isSelected);
    }
    /// <summary>
    /// Linear scan with case-sensitive ordinal comparison; a null or empty list gives false.
    /// </summary>
    public bool ContainsItem(string itemName)
    {
        if (ItemShopData == null)
        {
            if (debug)
            {
                Debug.Log("Unable to find the " + itemName + " shop item because ItemShopData is null.");
            }
            return false;
        }
        if (ItemShopData.Count == 0)
        {
            if (debug)
            {
                Debug.Log("Unable to find the " + itemName + " shop item because ItemShopData is empty.");
            }
            return false;
        }
        for (int i = 0; i < ItemShopData.Count; i++)
        {
            if (ItemShopData[i].itemName.Equals(itemName))
            {
                return true;
            }
        }
        return false;

    }
    /// <summary>
    /// Returns the first matching position, or -1 when the list is null, empty or has no such name.
    /// </summary>
    public int IndexOfItem(string itemName)
    {
        if (ItemShopData == null)
        {
            if (debug)
            {
                Debug.Log("Unable to get the index of the " + itemName + " shop item because ItemShopData is null.");
            }
            return -1;
        }
        if (ItemShopData.Count == 0)
        {
            if (debug)
            {
                Debug.Log("Unable to get the index of the " + itemName + " shop item because ItemShopData is empty.");
            }
            return -1;
        }
        for (int i = 0; i < ItemShopData.Count; i++)
        {
            if (ItemShopData[i].itemName.Equals(itemName))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Removes only the first entry with that name; the entries after it shift down one index.
    /// </summary>
    public void RemoveItem(string itemName)
    {
        if (ItemShopData == null)
        {
            if (debug)
            {
                Debug.Log("Unable to remove the " + itemName + " shop item because ItemShopData is null.");
            }
            return;
        }
        if (ItemShopData.Count == 0)
        {
            if (debug)
            {
                Debug.Log("Unable to remove the " + itemName + " shop item because ItemShopData is empty.");
            }
            return;
        }
        int index = IndexOfItem(itemName);
        if (index != -1)// -1 shows that the item was not found
        {
            ItemShopData.RemoveAt(index);
        }

    }
    /// <summary>
    /// Scans the list twice, in ContainsItem and then IndexOfItem; the returned Data is the stored
    /// object, so edits to it change the shop.
    /// </summary>
    public Data GetItem(string itemName)
    {
        if (!ContainsItem(itemName))
        {
            if (debug)
            {
                Debug.Log("Unable to retrieve the " + itemName + " item because it wans not found in the ItemShopData.");
            }
            return null;
        }
        return ItemShopData[IndexOfItem(itemName)];
    }

    /// <summary>
    /// Selects the named item and deselects the others in one pass. A locked item must be bought
    /// first: on success it is selected and "ItemBought" is sent; on failure "CoinShop" is sent and
    /// false returned. An unlocked item sends "WispSelected". If no name matches, every item ends
    /// deselected and the scroller moves to the last row.
    /// </summary>
    public bool SelectItem(string itemName)
    {
        int scrollerIndex = ItemShopData.Count - 1;
        // The item selected before, selected again if a purchase fails.
        int previousIndex = -1;
        for (int i = 0; i < ItemShopData.Count; i++)
        {
            if (ItemShopData[i].itemName.Equals(itemName))
            {
                scrollerIndex = i;
                if (ItemShopData[i].isLocked)
                {
                    // Buy
                    if (BuyItem(i))
                    {
                        ItemShopData[i].isSelected = true;
                        UIManager.SendGameEvent("ItemBought");
                        
                    }
                    else
                    {
                        UIManager.SendGameEvent("CoinShop");
                        // Earlier items were already deselected, so the one selected before gets
                        // its selection back; items after this index are unchanged.
                        if (previousIndex != -1)
                        {
                            ItemShopData[previousIndex].isSelected = true;
                        }
                        return false;
                    }
                }
                else
                {
                    UIManager.SendGameEvent("WispSelected");
                    ItemShopData[i].isSelected = true;
                }
            }
            else
            {
                if (ItemShopData[i].isSelected)
                {
                    previousIndex = i;
                }
                ItemShopData[i].isSelected = false;
            }
        }
        // Normalised scroll position, e.g. index 2 of 5 items gives 2/4 = 0.5; with a single item
        // the divisor is kept at 1.
        Scroller.ReloadData(scrollerIndex /Mathf.Max(1f, ItemShopData.Count-1));
        return true;
    }

    /// <summary>
    /// Searches the inspector list ShopItems, not ItemShopData, by id and returns the first match's
    /// name, or an empty string if none matches.
    /// </summary>
    internal string GetItemName(int id)
    {
        for (int i = 0; i < ShopItems.Count; i++)
        {
            if (ShopItems[i].itemId == id)
                return ShopItems[i].itemName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Spends the price only when the balance covers it: 25 coins and a price of 10 leaves 15 and
    /// unlocks the item, while 5 coins changes nothing. It neither selects the item nor refreshes
    /// the scroller; SelectItem does that.
    /// </summary>
    public bool BuyItem(int itemIndex)
    {
        if (EzDataManager.Instance.currencyTotal >= ItemShopData[itemIndex].itemValue)
        {
            EzDataManager.Instance.currencyTotal -= ItemShopData[itemIndex].itemValue;
            //Save user data locally
            GameManager.Instance.connectivityManager.SaveUserDataLocally();
            ItemShopData[itemIndex].isLocked = false;
            return true;
        }
        else
        {
            return false;
        }
    }


    /// <summary>
    /// Unlocks every entry with this name, not just the first, then redraws the visible cells
    /// without reloading the list.
    /// </summary>
    public void UnlockItem(string itemName)
    {
        for (int i = 0; i < ItemShopData.Count; i++)
        {
            if (ItemShopData[i].itemName.Equals(itemName))
            {
                ItemShopData[i].isLocked = false;
            }
        }
        Scroller.RefreshActiveCellViews();
    }

    public void UnlockItem(int itemIndex, bool reloadData = false)
    {
        ItemShopData[itemIndex].isLocked = false;
        if (reloadData)
        {
            Scroller.RefreshActiveCellViews();
        }
    }

    public void LockItem(int itemIndex, bool reloadData = false)
    {
        ItemShopData[itemIndex].isLocked = true;
        if (reloadData)
        {
            Scroller.RefreshActiveCellViews();
        }
    }

    public void LockItem(string itemName)
    {
        for (int i = 0; i < ItemShopData.Count; i++)
        {
            if (ItemShopData[i].itemName.Equals(itemName))
            {
                ItemShopData[i].isLocked = true;
            }
        }
        Scroller.RefreshActiveCellViews();
    }

    /// <summary>
    /// Clears first, so a null or empty ShopItems leaves the shop empty, though the scroller is
    /// then not reloaded.
    /// </summary>
    public void LoadDefaultShopItems()
    {
        ResetItemShopData();
        if (ShopItems == null)
        {
            if (debug)
            {
                Debug.Log("Unable to add DefaultShopItems because ShopItems is null.");
            }
            return;
        }
        if (ShopItems.Count == 0)
        {
            if (debug)
            {
                Debug.Log("Unable to add DefaultShopItems because ShopItems is empty.");
            }
            return;
        }
        for (int i = 0; i < ShopItems.Count; i++)
        {
            AddItem(ShopItems[i]);
        }
        // A normalised scroll position of 0 puts the list at its start.
        Scroller.ReloadData(0f);
    }

    /// <summary>
    /// Takes a recycled or new cell for the prefab and names it after the item, e.g. id 3 named
    /// Star gives "ShopItem_3_Star", before filling it.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        ItemCellView cellView = Scroller.GetCellView(ItemCellViewPrefab) as ItemCellView;
        cellView.name = "ShopItem_" + ItemShopData[dataIndex].itemId + "_" + ItemShopData[dataIndex].itemName;
        cellView.SetData(ItemShopData[dataIndex]);
        return cellView;
    }
    /// <summary>
    /// Maps each item, in list order, to 0 if locked and 1 if unlocked, so locked, unlocked, locked
    /// gives {0, 1, 0}.
    /// </summary>
    public int[] GetItemStatusArray()
    {
        int[] itemStatusDescArray = new int[ItemShopData.Count];
        for (int i = 0; i < itemStatusDescArray.Length; i++)
        {
            if (ItemShopData[i].isLocked)
            {
                itemStatusDescArray[i] = 0;
            }
            else
            {
                itemStatusDescArray[i] = 1;
            }
        }
        return itemStatusDescArray;
    }
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return CellViewHeight;
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return ItemShopData.Count;
    }

    public int GetNumberOfItems()
    {
        return ItemShopData.Count;
    }
}
