// Prefab table: the shop's list row, Prefabs/MagicListItem, whose children MagicViewComponent reads by index.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// MagicViewComponent reads these children by their place under root, so keep this order of
        /// Obj calls: adding, dropping or moving a child here changes the place of every child
        /// after it.
        /// </summary>
        [Prefab("Prefabs/MagicListItem")]
        private static GameObject ShopMagicListItem()
        {
            GameObject root = Obj("MagicListItem", null);
            Obj("Background", root, typeof(UISprite));
            Obj("Name", root, typeof(UILabel));
            Obj("Icon", root, typeof(UISprite));
            Obj("Description", root, typeof(UILabel));
            GameObject buy = Obj("BuyButton", root, typeof(BuyButtonListener));
            Obj("Label", buy, typeof(UILabel)).GetComponent<UILabel>().text = "Buy";
            Obj("Price", buy, typeof(UILabel));
            // The spinner starts switched off.
            Obj("LoadingAnimation", root).SetActive(false);
            Obj("Count", root, typeof(UILabel));
            Obj("CountBackground", root, typeof(UISprite));
            GameObject get = Obj("VideoButton", root, typeof(GetProductByViewAdvertisingVideoButtonListener));
            Obj("Label", get, typeof(UILabel)).GetComponent<UILabel>().text = "Get for a video";
            return root;
        }
    }
}
