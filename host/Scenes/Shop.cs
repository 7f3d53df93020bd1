// Scene table: ShopMobile, the shop.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        [Scene("ShopMobile")]
        private static void ShopMobile()
        {
            GameObject root = Obj("ShopController", null, typeof(UIRoot), typeof(ShopController));
            Obj("Anchor", root);
            Obj("AdColony", root, typeof(ShopAdColonyComponent));
            Obj("MagicView", root, typeof(MagicViewComponent));
            GameObject money = Obj("MoneyIndicator", root, typeof(MoneyIndicator));
            money.GetComponent<MoneyIndicator>().scoresLabel = Obj("Coins", money, typeof(UILabel)).GetComponent<UILabel>();
            // The rows (Prefabs/MagicListItem) go into the draggable panel's grid.
            GameObject panel = Obj("DragablePanel", root, typeof(UIPanel), typeof(UIDraggablePanel));
            Set(root.GetComponent<ShopController>(), "_dragablePanel", Obj("Grid", panel, typeof(UIGrid)));
        }
    }
}
