// Scene table: ChapterMobile, the campaign's level map of the player's race.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        [Scene("ChapterMobile")]
        private static void ChapterMobile()
        {
            PlayboardCommon();
            GameObject root = Obj("ChapterController", null, typeof(ChapterController));
            ChapterController controller = root.GetComponent<ChapterController>();
            List<GameObject> comics = new List<GameObject>();
            // Each name here gives one comics wrapper, kept in this order in the list handed to
            // the controller: Chapter_0 first, Chapter_1 second.
            foreach (string chapter in new[] { "Chapter_0", "Chapter_1" })
            {
                // Each wrapper starts hidden. Its Comics component gets a lifetime of 5 and the
                // Animator on the same object, and a tap sends OnClickComics to root.
                GameObject wrapper = BoardHidden(Obj("ComicsWrapper" + chapter, root, typeof(Animator), typeof(Comics), typeof(UIButtonMessage)));
                Set(wrapper.GetComponent<Comics>(), "_animationLifetime", 5f);
                Set(wrapper.GetComponent<Comics>(), "_animator", wrapper.GetComponent<Animator>());
                PlayboardButton(wrapper, root, "OnClickComics");
                comics.Add(wrapper);
            }
            Set(controller, "_comicsWrappers", comics);
            Set(controller, "fadingPanel", Obj("FadingPanel", root, typeof(FadingPanel)).GetComponent<FadingPanel>());
            // The two chunk prefabs are fetched through Resources by path, so they must be
            // registered under these exact names.
            Set(controller, "_buttonChunkPrefab", Resources.Load("Prefabs/IronButtonsChunk"));
            Set(controller, "_papirusButtonChunkPrefab", Resources.Load("Prefabs/PapirusButtonsChunk"));
            // There is one map background for each race. Both start hidden.
            Set(controller, "_ironLevelMapBackground", BoardHidden(Obj("IronMap", root, typeof(UITexture))));
            Set(controller, "_papirusLevelMapBackground", BoardHidden(Obj("PapirusMap", root, typeof(UITexture))));
            // The chunks' grid is the draggable panel itself: the friends' badges switch it off while they are added.
            GameObject chunks = Obj("Chunks", root, typeof(UIPanel), typeof(UIDraggablePanel));
            Set(controller, "_chunksGrid", chunks);
            Set(controller, "_chunksDragPanel", chunks.GetComponent<UIDraggablePanel>());
            GameObject friendsPanel = BoardHidden(Obj("FriendsPanel", root));
            BoardLabel("FriendsPanelLabel", friendsPanel);
            // The friends' grid sits in its own UIPanel inside the hidden FriendsPanel, and the
            // controller keeps only the grid.
            controller.gridFullFriendsInfo = Obj("Grid", Obj("FriendsList", friendsPanel, typeof(UIPanel)), typeof(UIGrid)).GetComponent<UIGrid>();
            PlayboardButton(Obj("ReturnButton", root, typeof(UIButtonMessage)), root, "OnClickReturnButton");
            GameObject money = Obj("MoneyIndicator", root, typeof(MoneyIndicator));
            // The coins label is a child of the money indicator, which shows the player's coins.
            money.GetComponent<MoneyIndicator>().scoresLabel = BoardLabel("Coins", money);
        }
    }
}
