// Prefab table: the inventory's row, Prefabs/InventoryItem, and the gift dialog's item, Prefabs/DailyGiftItem, whose children the code reads by index.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        // UserInventory: 1 name, 2 icon, 3 description, 4 count; the row is found again by its UIDragPanelContents.
        [Prefab("Prefabs/InventoryItem")]
        private static GameObject DailyInventoryItem()
        {
            GameObject root = Obj("InventoryItem", null, typeof(UIDragPanelContents));
            Obj("Background", root, typeof(UISprite));
            Obj("Name", root, typeof(UILabel));
            Obj("Icon", root, typeof(UISprite));
            Obj("Description", root, typeof(UILabel));
            Obj("Count", root, typeof(UILabel));
            return root;
        }

        // DailyTaskDialogSceneComponent: 0 name, 1 count, 2 icon.
        [Prefab("Prefabs/DailyGiftItem")]
        private static GameObject DailyGiftItem()
        {
            GameObject root = Obj("DailyGiftItem", null);
            Obj("GiftName", root, typeof(UILabel));
            Obj("GiftCount", root, typeof(UILabel));
            Obj("GiftIcon", root, typeof(UISprite));
            return root;
        }
    }
}
