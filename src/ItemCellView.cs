/*
 * Fills one recycled shop cell from an item's data: icon, name, price, click events and the
 * selected and lock visuals.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using DoozyUI;

public class ItemCellView : EnhancedScrollerCellView
{

    public UIButton uiButton;
    public Image ItemIcon;
    public GameObject SelectedBackground;
    public GameObject Locked;
    public Text ItemValue;
    public GameObject Unlocked;
    public Text ItemName;
    public List<string> SendGameEvents = new List<string>();
    public void SetData(ItemShopManager.Data data)
    {
        ItemIcon.sprite = data.itemIcon;
        ItemName.text = data.itemName;
        ItemValue.text = data.itemValue.ToString();
        // Cells are reused across items, so the old events are cleared first; item id 3 then fires
        // "BuyItem_3", followed by each SendGameEvents entry.
        uiButton.onClickGameEvents.Clear();
        uiButton.AddGameEvent("BuyItem_" + data.itemId, UIButton.ButtonActionType.OnClick);
        if (SendGameEvents != null && (SendGameEvents.Count > 0))
        {
            for (int i = 0; i < SendGameEvents.Count; i++)
            {
                uiButton.AddGameEvent(SendGameEvents[i], UIButton.ButtonActionType.OnClick);
            }
        }
        SelectedBackground.SetActive(data.isSelected);
        // Locked and Unlocked are always set to opposite states.
        Locked.SetActive(data.isLocked);
        Unlocked.SetActive(!data.isLocked);
    }
}
