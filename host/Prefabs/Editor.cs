// Prefab table: the level editor's prefabs (a row of its level list).
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>A row of the editor's level list: a tap calls OnClickItem; its "Level" label shows the level's number or "New".</summary>
        [Prefab("Prefabs/ItemLevel")]
        private static GameObject EditorItemLevel()
        {
            GameObject root = Obj("ItemLevel", null, typeof(ItemLevelComponent), typeof(UIButtonMessage));
            root.GetComponent<UIButtonMessage>().functionName = "OnClickItem";
            Obj("Level", root, typeof(UILabel));
            return root;
        }
    }
}
