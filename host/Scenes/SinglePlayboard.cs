// Scene table: SinglePlayboardMobile, a campaign match against the AI; its pieces serve the other match scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// Builds the campaign match scene, and its helpers supply the other match scenes too.
        /// Playboard calls PlayboardCommon first, because the board's scaler needs the camera it
        /// returns, then creates the controller object and hangs every part beneath it. Most parts
        /// reach the controller through Set, by field name, so these strings must match the
        /// controller's fields. Buttons reach the controller in one of two ways: a Button component
        /// that holds the controller, a button name and a value, or a UIButtonMessage that names a
        /// handler on its target. Parts the match reveals later start hidden through BoardHidden.
        /// </summary>
        [Scene("SinglePlayboardMobile")]
        private static void SinglePlayboardMobile()
        {
            Playboard(typeof(SinglePlayerController));
        }

        /// <summary>
        /// The match scene with a controller of the type given (SinglePlayerController or a subclass):
        /// the camera, the board, the stars, the buttons (Shuffle, Ready, Pass, Surrender, the tie's
        /// Scissors/Stone/Paper, Sound, Music, the pause panel's PauseContinue and PauseQuit), the spell panels
        /// and the indicators. Returns the controller's object.
        /// </summary>
        public static GameObject Playboard(Type controllerType)
        {
            Camera camera = PlayboardCommon();
            Obj("FightAnimationWrapper", null);
            // The object is named after the controller type and gets that type as its component,
            // so the editor's test play passes PlayerRedactorController here.
            GameObject root = Obj(controllerType.Name, null, controllerType);
            // The component is fetched as the base type, so a subclass is found as well; any other
            // type would give null here and every Set below would have no controller.
            SinglePlayerController controller = root.GetComponent<SinglePlayerController>();
            ObjectFitSizeToCamera scaler;
            // The scaler comes back through the out parameter and is stored next to the grid, so
            // the controller holds both halves of the board.
            Set(controller, "grid", PlayboardBoard(root, camera, ObjectFitSizeToCamera.ScaleMode.modeSinglePlayer, Grid.modeScaleUnit.scaleUnitSinglePlayer, out scaler));
            Set(controller, "_scaler", scaler);

            Set(controller, "starGrid", PlayboardStars(root));

            Set(controller, "ironMagicPanel", PlayboardMagicPanel("IronMagicPanel", root, controller, "TestButton_Fireball", "FireBallCount", MagicEffect.Fireball, "OnClickFireballButton"));
            Set(controller, "papirusMagicPanel", PlayboardMagicPanel("PapirusMagicPanel", root, controller, "TestButton_Lightning", "LightningCount", MagicEffect.Lightning, "OnClickLightningButton"));

            Set(controller, "beforePlayButtonPanel", PlayboardBeforeButtons(root, controller));
            Set(controller, "_passButton", BoardHidden(PlayboardCallButton("Pass", root, controller, "PassButton", 1)));
            PlayboardCallButton("Surrender", root, controller, "SurrenderButton", 1);
            Set(controller, "_pressReadyNotify", PlayboardNotify(root));
            // One tie object serves two fields: tieDialog holds its DialogWindow, and tiePanel
            // holds a UIPanel added to the same object.
            DialogWindow tie = PlayboardTie(root, controller);
            Set(controller, "tieDialog", tie);
            Set(controller, "tiePanel", tie.gameObject.AddComponent<UIPanel>());
            Set(controller, "timerSprite", PlayboardTimer(root));

            // Sound and Music are created unlabelled because each gets its own named SoundLabel or
            // MusicLabel, which the controller keeps alongside the foreground sprite.
            GameObject sound = PlayboardCallButton("SoundButton", root, controller, "SoundButton", 1, false);
            Set(controller, "_soundButtonForeground", BoardSprite("Foreground", sound));
            Set(controller, "_soundLabel", BoardLabel("SoundLabel", sound));
            GameObject music = PlayboardCallButton("MusicButton", root, controller, "MusicButton", 1, false);
            Set(controller, "_musicButtonForeground", BoardSprite("Foreground", music));
            Set(controller, "_musicLabel", BoardLabel("MusicLabel", music));

            // The moving panel returned here is not stored, unlike the online scene, which keeps
            // it as pauseMovingPanel.
            PlayboardPause(root, controller);

            Set(controller, "backgroundImage", Obj("Background", root, typeof(UITexture)).GetComponent<UITexture>());
            GameObject scores = Obj("ScoresIndicator", root, typeof(ScoresIndicator));
            scores.GetComponent<ScoresIndicator>().scoresLabel = BoardLabel("Coins", scores);
            return root;
        }

        /// <summary>
        /// The board under PARENT: a scaler that grows until its corner point meets the screen's
        /// (then the board is ready), and the grid in it with the panel its units and tower stand on.
        /// </summary>
        public static Grid PlayboardBoard(GameObject parent, Camera camera, ObjectFitSizeToCamera.ScaleMode mode, Grid.modeScaleUnit unitMode, out ObjectFitSizeToCamera scaler)
        {
            GameObject scalerObject = Obj("Scaler", parent, typeof(ObjectFitSizeToCamera));
            scaler = scalerObject.GetComponent<ObjectFitSizeToCamera>();
            scaler.scaleMode = mode;
            Set(scaler, "_camera", camera);
            // The two corner points keep the same shape: with the scaler at the parent's origin, a
            // uniform scale of 1.2 lines them up, since 0.5 × 1.2 = 0.6 and 0.4 × 1.2 = 0.48.
            Set(scaler, "_multiplier", 1f);
            scaler.upRightLocalPoint = Obj("UpRightLocalPoint", scalerObject);
            scaler.upRightLocalPoint.transform.localPosition = new Vector3(0.5f, 0.4f, 0f);
            // The global point hangs on the parent, not on the scaler, so growing the scaler moves
            // only the local point toward it.
            scaler.upRightGlobalPoint = Obj("UpRightGlobalPoint", parent);
            scaler.upRightGlobalPoint.transform.localPosition = new Vector3(0.6f, 0.48f, 0f);
            GameObject gridObject = Obj("Grid", scalerObject, typeof(Grid));
            Grid grid = gridObject.GetComponent<Grid>();
            // Each scene that needs another unit size sets its own scale after this call: the
            // editor sets 5, and the online scene spaces its 6x7 cells by grid.scale.
            grid.scale = 0.2f;
            grid.scaleMode = unitMode;
            grid.objectFitSizeToCamera = scaler;
            // Units and the tower are parented under this panel inside the grid, so they scale
            // together with the board.
            grid.panelWithUnits = Obj("PanelWithUnits", gridObject, typeof(UnitStateComponent));
            Serialized.LeaveEmpty(grid, "cellToMoveFrom", "cellToMoveTo", "cellToMoveOpponentFrom", "cellToMoveOpponentTo");
            Set(grid, "_backgroundSprite", BoardSprite("BoardBackground", gridObject));
            return grid;
        }

        /// <summary>What every scene of the board and the map has: the UI camera, the "Anchor" the preloader hangs on, the sound manager.</summary>
        public static Camera PlayboardCommon()
        {
            GameObject camera = Obj("Camera", null, typeof(Camera), typeof(UICamera));
            // The MainCamera tag is what lets Camera.main find this camera.
            camera.tag = "MainCamera";
            Obj("Anchor", null);
            GameObject sounds = Obj("SoundManager", null, typeof(AudioSource), typeof(SoundManager));
            // The array holds a single clip, loaded by its path under Resources.
            sounds.GetComponent<SoundManager>().magicCheaterSounds = new[] { (AudioClip)Resources.Load("Sounds/MagicCheater", typeof(AudioClip)) };
            return camera.GetComponent<Camera>();
        }

        /// <summary>A spell panel (hidden until the match knows the player may cast): the race's kill spell, freeze and teleport.</summary>
        private static MagicPanel PlayboardMagicPanel(string name, GameObject parent, SinglePlayerController controller, string killButton, string killCount, MagicEffect killEffect, string killHandler)
        {
            GameObject panel = BoardHidden(Obj(name, parent, typeof(MagicPanel)));
            List<MagicIcon> icons = new List<MagicIcon>
            {
                PlayboardSpellButton(panel, controller.gameObject, killButton, killCount, killEffect, killHandler),
                PlayboardSpellButton(panel, controller.gameObject, "TestButton_Freeze", "FreezeCount", MagicEffect.Freeze, "OnClickFreezeButton"),
                PlayboardSpellButton(panel, controller.gameObject, "TestButton_Teleport", "TeleportCount", MagicEffect.Teleport, "OnClickTeleportAllyUnitButton")
            };
            Set(panel.GetComponent<MagicPanel>(), "_icons", icons);
            // Every spell panel gets its own CancelMagic button, which calls the controller's
            // CancelMagicButton with value 1.
            PlayboardCallButton("CancelMagic", panel, controller, "CancelMagicButton", 1);
            return panel.GetComponent<MagicPanel>();
        }

        /// <summary>
        /// Builds one spell button: a tap sends HANDLER to the controller object, the label named
        /// COUNT shows its count, and the loading animation and highlight start hidden. The sprite
        /// names come from the enum's name: MagicEffect.Fireball gives "Fireball_active" and
        /// "Fireball_inactive".
        /// </summary>
        public static MagicIcon PlayboardSpellButton(GameObject panel, GameObject controller, string name, string count, MagicEffect effect, string handler)
        {
            // UIButtonMessage must be added here, because PlayboardButton fetches that component
            // and does not create it.
            GameObject button = Obj(name, panel, typeof(MagicIcon), typeof(UIButtonMessage));
            PlayboardButton(button, controller, handler);
            BoardLabel(count, button);
            BoardHidden(Obj("LoadingAnimation", button, typeof(UISprite)));
            MagicIcon icon = button.GetComponent<MagicIcon>();
            Set(icon, "_magicEffect", effect);
            Set(icon, "_activeName", effect + "_active");
            Set(icon, "_inactiveName", effect + "_inactive");
            Set(icon, "_iconSprite", BoardSprite("Icon", button));
            Set(icon, "_iconHighlightSprite", BoardHidden(Obj("Highlight", button, typeof(UISprite))).GetComponent<UISprite>());
            return icon;
        }

        /// <summary>A scene button: a tap calls the controller's "OnClick" + BUTTONNAME with VALUE; its label (NAME + "Label") shows its name.</summary>
        /// <summary>The star grid under ROOT with its slots.</summary>
        public static StarGrid PlayboardStars(GameObject root)
        {
            GameObject stars = Obj("StarGrid", root, typeof(AudioSource), typeof(StarGrid));
            stars.transform.localPosition = new Vector3(0.8f, 0.85f, 0f);
            List<GameObject> slots = new List<GameObject>();
            for (int i = 0; i < StarGrid.MAX_STARS_COUNT; i++)
            {
                // Slots are numbered from 1 and spaced 0.1 apart from x 0; with three stars they
                // would sit at 0, 0.1 and 0.2, named StarSlot1 to StarSlot3.
                GameObject slot = Obj("StarSlot" + (i + 1), stars, typeof(UISprite));
                slot.transform.localPosition = new Vector3(0.1f * i, 0f, 0f);
                slots.Add(slot);
            }
            // The grid receives the slots in creation order, left to right.
            stars.GetComponent<StarGrid>().starPositions = slots;
            return stars.GetComponent<StarGrid>();
        }

        /// <summary>The Shuffle and Ready buttons shown before the round.</summary>
        public static GameObject PlayboardBeforeButtons(GameObject root, MonoBehaviour controller)
        {
            GameObject before = Obj("BeforePlayButtons", root);
            // Both buttons pass 1; the button name alone tells the controller which of them was
            // tapped.
            PlayboardCallButton("Shuffle", before, controller, "ShuffleButton", 1);
            PlayboardCallButton("Ready", before, controller, "ReadyButton", 1);
            return before;
        }

        /// <summary>The hidden "press READY first" hint.</summary>
        public static NotifyWindow PlayboardNotify(GameObject root)
        {
            GameObject notify = BoardHidden(Obj("PressReadyNotify", root, typeof(NotifyWindow)));
            BoardLabel("Text", notify, "Press READY first");
            return notify.GetComponent<NotifyWindow>();
        }

        /// <summary>The hidden tie dialog with its three weapons.</summary>
        public static DialogWindow PlayboardTie(GameObject root, MonoBehaviour controller)
        {
            GameObject tie = BoardHidden(Obj("TieDialog", root, typeof(DialogWindow)));
            Set(tie.GetComponent<DialogWindow>(), "dialogText", BoardLabel("Text", tie, "Tie! Choose your weapon"));
            // Here the value carries the weapon: TieButton receives the unit class constant of the
            // chosen button.
            PlayboardCallButton("Scissors", tie, controller, "TieButton", Unit.UNIT_CLASS_SCISSORS);
            PlayboardCallButton("Stone", tie, controller, "TieButton", Unit.UNIT_CLASS_STONE);
            PlayboardCallButton("Paper", tie, controller, "TieButton", Unit.UNIT_CLASS_PAPER);
            return tie.GetComponent<DialogWindow>();
        }

        /// <summary>The turn timer sliding between its opened and closed places.</summary>
        public static UISpriteAnimation PlayboardTimer(GameObject root)
        {
            GameObject timer = Obj("Timer", root, typeof(UISpriteAnimation), typeof(TimerTween));
            TimerTween tween = timer.GetComponent<TimerTween>();
            // Both markers are children of root rather than of the timer, so they stay put while
            // the tween moves the timer between them.
            tween.openedPositionObject = Obj("TimerOpened", root).transform;
            tween.closedPositionObject = Obj("TimerClosed", root).transform;
            return timer.GetComponent<UISpriteAnimation>();
        }

        /// <summary>
        /// The pause panel: a tap on its handle or Escape pulls it down and stops the time; Continue
        /// sends it up again. Returns its moving part.
        /// </summary>
        public static MovingPanelController PlayboardPause(GameObject root, MonoBehaviour controller)
        {
            GameObject pause = Obj("PausePanel", root, typeof(DraggeblePauseController));
            GameObject moving = Obj("MovingPanel", pause, typeof(MovingPanelController));
            // The moving part starts one unit up, its place when the pause panel is closed.
            moving.transform.localPosition = new Vector3(0f, 1f, 0f);
            DraggeblePauseController draggable = pause.GetComponent<DraggeblePauseController>();
            // The draggable controller and the moving panel are wired to each other, so each can
            // reach the other.
            Set(draggable, "_movingPanel", moving);
            Set(draggable, "_backGround", Obj("PauseBackground", pause, typeof(UISprite)));
            Set(draggable, "panelSprite", Obj("PanelSprite", moving, typeof(UISlicedSprite)).GetComponent<UISlicedSprite>());
            // This is a prefix for the panel sprite's name, not a complete sprite name.
            Set(draggable, "panelSpriteName", "pause_panel_");
            // This sets the panel's movement speed.
            Set(draggable, "_speedMoving", 0.05f);
            Set(moving.GetComponent<MovingPanelController>(), "_draggeblePauseController", draggable);
            // Both pause buttons are unlabelled and pass 1; Continue calls ContinueButton and Quit
            // calls QuitYesButton.
            PlayboardCallButton("PauseContinue", moving, controller, "ContinueButton", 1, false);
            PlayboardCallButton("PauseQuit", moving, controller, "QuitYesButton", 1, false);
            return moving.GetComponent<MovingPanelController>();
        }

        /// <summary>
        /// By default the button gets a label named NAME plus "Label" that shows NAME, so
        /// "Scissors" gets a "ScissorsLabel" child reading Scissors. VALUE is passed along to the
        /// controller's handler.
        /// </summary>
        private static GameObject PlayboardCallButton(string name, GameObject parent, MonoBehaviour controller, string buttonName, int value, bool labelled = true)
        {
            GameObject o = Obj(name, parent, typeof(Button));
            Button button = o.GetComponent<Button>();
            button.controller = controller;
            button.buttonName = buttonName;
            button.buttonValue = value;
            if (labelled)
            {
                BoardLabel(name + "Label", o, name);
            }
            return o;
        }

        /// <summary>Makes O's UIButtonMessage send HANDLER to TARGET.</summary>
        private static void PlayboardButton(GameObject o, GameObject target, string handler)
        {
            // O must already carry a UIButtonMessage; every caller adds one when it creates the
            // object.
            UIButtonMessage message = o.GetComponent<UIButtonMessage>();
            message.target = target;
            message.functionName = handler;
        }
    }
}
