// Scene table: RedactorMobile, the level editor, and PlayerRedactorDesktop, its test play of a level.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// The editor: the board (cells 5 units wide, seen from z -1000 so that the blocks on the
        /// cells, the panel's tower and the board are all in front of the camera), the side panel
        /// with the block and the tower to drag onto the board (a drop on the panel takes them off),
        /// the level list and the level's editors, and the Save, Save New, Start and music buttons.
        /// </summary>
        [Scene("RedactorMobile")]
        private static void RedactorMobile()
        {
            Camera camera = PlayboardCommon();
            camera.orthographicSize = 25f;
            camera.transform.position = new Vector3(0f, 0f, -1000f);
            GameObject root = Obj("EditorLevelsController", null, typeof(EditorLevelsController));
            EditorLevelsController controller = root.GetComponent<EditorLevelsController>();
            ObjectFitSizeToCamera scaler;
            Grid grid = PlayboardBoard(root, camera, ObjectFitSizeToCamera.ScaleMode.modeSinglePlayer, Grid.modeScaleUnit.scaleUnitSinglePlayer, out scaler);
            grid.scale = 5f;
            controller.panelWithUnits = grid.panelWithUnits;
            controller.backgroundImage = Obj("Background", root, typeof(UITexture)).GetComponent<UITexture>();
            controller.spriteMusicButton = EditorButton("MusicButton", root, root, "OnClickMusicButton", null).AddComponent<UISprite>();
            EditorButton("Save", root, root, "OnClickButtonReSave", "Save");
            EditorButton("SaveNew", root, root, "OnClickButtonSaveNewLevel", "Save New");
            EditorButton("Start", root, root, "OnClickStartButton", "Start");

            GameObject panel = Obj("Panel", root, typeof(BoxCollider));
            panel.transform.localPosition = new Vector3(-32f, 0f, 10f);
            panel.GetComponent<BoxCollider>().size = new Vector3(16f, 50f, 1f);
            GameObject block = Obj("Block", panel, typeof(UISprite), typeof(BoxCollider), typeof(BlockedCellRedactorComponent));
            block.transform.localPosition = new Vector3(0f, 15f, -10f);
            block.transform.localScale = new Vector3(4f, 4f, 1f);
            controller.blockedCellRedactorComponent = block.GetComponent<BlockedCellRedactorComponent>();
            TowerRedactorComponent tower = Obj("Tower", root, typeof(TowerRedactorComponent)).GetComponent<TowerRedactorComponent>();
            tower.towerPlaceHolder = Obj("TowerPlaceHolder", panel).transform;
            tower.towerPlaceHolder.localPosition = new Vector3(0f, -12f, -10f);
            tower.popUpListTower = EditorPopup("TowerPopup", tower.gameObject);
            controller.towerRedactorComponent = tower;

            ExplorerRedactorComponent explorer = Obj("Explorer", root, typeof(ExplorerRedactorComponent)).GetComponent<ExplorerRedactorComponent>();
            explorer.labelOfButtonCurrentLevel = EditorButton("CurrentLevel", explorer.gameObject, explorer.gameObject, "OnClickButtonCurrentLevel", "").GetComponent<UILabel>();
            explorer.draggablePanel = Obj("LevelList", explorer.gameObject, typeof(UIDraggablePanel)).GetComponent<UIDraggablePanel>();
            Obj("Grid", explorer.draggablePanel.gameObject, typeof(UIGrid));
            explorer.popUpRace = EditorPopup("RacePopup", explorer.gameObject);
            explorer.labelPath = Obj("Path", explorer.gameObject, typeof(UILabel)).GetComponent<UILabel>();
            controller.explorerRedactorComponent = explorer;

            SizeFieldRedactorComponent size = Obj("Size", root, typeof(SizeFieldRedactorComponent)).GetComponent<SizeFieldRedactorComponent>();
            size.xFieldSize = EditorInput("Width", size.gameObject);
            size.yFieldSize = EditorInput("Height", size.gameObject);
            EditorButton("Accept", size.gameObject, size.gameObject, "OnClickButtonAccept", "Accept");
            controller.sizeFieldRedactor = size;

            controller.playerRaceRedactor = EditorPopup("PlayerRacePopup", root).gameObject.AddComponent<RaceRedactorComponent>();
            controller.playerRaceRedactor.isPlayerRace = true;
            controller.opponentRaceRedactor = EditorPopup("OpponentRacePopup", root).gameObject.AddComponent<RaceRedactorComponent>();
            controller.textureRedactorComponent = EditorPopup("BackgroundPopup", root).gameObject.AddComponent<TextureRedactorComponent>();
            controller.musicRedactor = EditorPopup("MusicPopup", root).gameObject.AddComponent<MusicRedactorComponent>();

            MagicRedactorComponent magic = EditorCheckbox("Magic", root).AddComponent<MagicRedactorComponent>();
            magic.magicPanel = Obj("MagicPanel", magic.gameObject);
            magic.killMagicInput = EditorInput("KillMagic", magic.magicPanel);
            magic.freezeMagicInput = EditorInput("FreezeMagic", magic.magicPanel);
            magic.teleportMagicInput = EditorInput("TeleportMagic", magic.magicPanel);
            controller.magicRedactorComponent = magic;

            BossRedactorComponent boss = EditorCheckbox("Boss", root).AddComponent<BossRedactorComponent>();
            boss.popUpListBoss = EditorPopup("BossPopup", boss.gameObject);
            boss.inputItemsPeriod = EditorInput("ItemsPeriod", boss.gameObject);
            boss.inputMagicPeriod = EditorInput("MagicPeriod", boss.gameObject);
            boss.inputBarrierPeriod = EditorInput("BarrierPeriod", boss.gameObject);
            boss.inputLives = EditorInput("Lives", boss.gameObject);
            boss.checkBoxOnlyBossInstantiate = Obj("OnlyBoss", boss.gameObject, typeof(UICheckbox)).GetComponent<UICheckbox>();
            boss.checkboxDoubleMagic = Obj("DoubleMagic", boss.gameObject, typeof(UICheckbox)).GetComponent<UICheckbox>();
            controller.bossRedactorComponent = boss;
        }

        /// <summary>The test play of the edited level: the single-player match with the editor's controller.</summary>
        [Scene("PlayerRedactorDesktop")]
        private static void PlayerRedactorDesktop()
        {
            Playboard(typeof(PlayerRedactorController));
        }

        /// <summary>A button whose tap sends HANDLER to TARGET; with a LABEL text, its own label shows it.</summary>
        private static GameObject EditorButton(string name, GameObject parent, GameObject target, string handler, string label)
        {
            GameObject o = Obj(name, parent, typeof(UIButtonMessage));
            o.GetComponent<UIButtonMessage>().target = target;
            o.GetComponent<UIButtonMessage>().functionName = handler;
            if (label != null)
            {
                o.AddComponent<UILabel>().text = label;
            }
            return o;
        }

        /// <summary>A text field showing its text in its own label.</summary>
        private static UIInput EditorInput(string name, GameObject parent)
        {
            return Obj(name, parent, typeof(UILabel), typeof(UIInput)).GetComponent<UIInput>();
        }

        /// <summary>A drop-down list showing its selection in its own label.</summary>
        private static UIPopupList EditorPopup(string name, GameObject parent)
        {
            UIPopupList list = Obj(name, parent, typeof(UILabel), typeof(UIPopupList)).GetComponent<UIPopupList>();
            list.textLabel = list.GetComponent<UILabel>();
            return list;
        }

        /// <summary>A check box whose clicks reach its object's OnSwitchCheckbox(bool).</summary>
        private static GameObject EditorCheckbox(string name, GameObject parent)
        {
            GameObject o = Obj(name, parent, typeof(UICheckbox));
            o.GetComponent<UICheckbox>().eventReceiver = o;
            o.GetComponent<UICheckbox>().functionName = "OnSwitchCheckbox";
            return o;
        }
    }
}
