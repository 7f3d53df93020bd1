// Scene table: TutorialSingleMobile, the scripted first match a new player is led through.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        private const int TutorialColumns = 4;
        private const int TutorialRows = 6;

        /// <summary>
        /// The tutorial's board of 4×6 cells placed in the scene (Cell(column.row)), its tips (each a
        /// label, Proceed on the tips that wait for it), the Shuffle/Ready panel, the fireball panel,
        /// the tie dialog and the pause bar (Surrender, SoundButton, MusicButton). The tutorial's
        /// controller comes first, so Norveren.SceneController.GetInstance() finds it (the preloader's
        /// delayed hide and the typed `call` reach it); the SinglePlayerController it holds as
        /// _controller lends the music buttons and the board, and is disabled, as its own match must
        /// not start here.
        /// </summary>
        [Scene("TutorialSingleMobile")]
        private static void TutorialSingleMobile()
        {
            Camera camera = PlayboardCommon();
            GameObject root = Obj("TutorialSingleController", null, typeof(TutorialSingleController));
            TutorialSingleController tutorial = root.GetComponent<TutorialSingleController>();
            ObjectFitSizeToCamera scaler;
            Grid grid = PlayboardBoard(root, camera, ObjectFitSizeToCamera.ScaleMode.modeTutorial, Grid.modeScaleUnit.scaleUnitTutorial, out scaler);
            for (int row = 1; row <= TutorialRows; row++)
            {
                for (int column = 1; column <= TutorialColumns; column++)
                {
                    GameObject cell = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Cell"));
                    cell.name = "Cell(" + column + "." + row + ")";
                    cell.transform.parent = grid.transform;
                    cell.transform.localPosition = new Vector3(column - 0.5f - TutorialColumns / 2f, TutorialRows / 2f - row + 0.5f, 0f) * grid.scale;
                    cell.transform.localScale = Vector3.one * grid.scale;
                    cell.GetComponent<Cell>().coordinates = new Vector2(column, row);
                }
            }
            Set(tutorial, "_grid", grid);
            Set(tutorial, "_scaler", scaler);

            // The script's cells: the king hides in the back row, the scissors march up column 3,
            // enemy 1 comes down to meet them, enemy 2 walks down column 1 into the player's hole.
            Set(tutorial, "_playerKing1stPosition", new Vector2(4, 5));
            Set(tutorial, "_playerKing2ndPosition", new Vector2(4, 6));
            Set(tutorial, "_playerUnit1StartCoordinates", new Vector2(3, 5));
            Set(tutorial, "_playerUnit1Phase3MoveToCoordinates", new Vector2(3, 4));
            Set(tutorial, "_playerUnit1Phase4MoveToCoordinates", new Vector2(3, 3));
            Set(tutorial, "_playerUnit1Phase9MoveToCoordinates", new Vector2(3, 2));
            Set(tutorial, "_playerUnit1Phase11MoveToCoordinates", new Vector2(3, 1));
            Set(tutorial, "_playerUnit1Phase15MoveToCoordinates", new Vector2(4, 1));
            Set(tutorial, "_aiUnit1StartCoordinates", new Vector2(3, 2));
            Set(tutorial, "_aiUnit1Phase2MoveToCoordinates", new Vector2(3, 3));
            Set(tutorial, "_aiUnit2StartCoordinates", new Vector2(1, 2));
            Set(tutorial, "_aiUnit2Phase5MoveToCoordinates", new Vector2(1, 3));
            Set(tutorial, "_aiUnit2Phase8MoveToCoordinates", new Vector2(1, 4));
            Set(tutorial, "_aiUnit2Phase10MoveToCoordinates", new Vector2(1, 5));
            Set(tutorial, "_aiUnit3Phase14MoveFromCoordinates", new Vector2(2, 2));
            Set(tutorial, "_aiUnit3Phase14MoveToCoordinates", new Vector2(2, 3));
            Set(tutorial, "_aiUnitPhase7ToBeShootWithFireballCoordinates", new Vector2(4, 2));
            Set(tutorial, "_aiMoveDelay", 1.5f);

            TutorialTip(root, tutorial, "_tipPhase0", "Welcome! Scissors beat paper, paper beats stone, stone beats scissors", true);
            TutorialTip(root, tutorial, "_tipPhase05", "Your army stands below; the enemy's weapons stay hidden until a fight", true);
            TutorialTip(root, tutorial, "_tipPhase1", "Press Shuffle to deal your army anew");
            TutorialTip(root, tutorial, "_tipPhase2", "Tap your king on Cell(4.5)");
            TutorialTip(root, tutorial, "_tipPhase3", "Tap Cell(4.6) to hide the king in the back row");
            TutorialTip(root, tutorial, "_tipPhase4", "Press Ready to start the battle");
            TutorialTip(root, tutorial, "_tipPhase5", "Tap your scissors on Cell(3.5)");
            TutorialTip(root, tutorial, "_tipPhase6", "Tap Cell(3.4) to step forward");
            TutorialTip(root, tutorial, "_tipPhase7", "Paper comes! Tap Cell(3.4), then Cell(3.3) to attack it");
            TutorialTip(root, tutorial, "_tipPhase85", "Scissors cut paper: you won the fight", true);
            TutorialTip(root, tutorial, "_tipPhase10", "Press the fireball");
            TutorialTip(root, tutorial, "_tipPhase11", "Tap the enemy on Cell(4.2) to burn it");
            TutorialTip(root, tutorial, "_tipPhase13", "Tap Cell(3.3), then Cell(3.2)");
            TutorialTip(root, tutorial, "_tipPhase14", "The enemy on Cell(1.4) walks toward your hole", true);
            TutorialTip(root, tutorial, "_tipPhase145", "A hole kills every attacker", true);
            TutorialTip(root, tutorial, "_tipPhase15", "Tap Cell(3.2), then Cell(3.1) to attack");
            TutorialTip(root, tutorial, "_tipPhase16", "The same weapons: a tie! Choose a new weapon");
            TutorialTip(root, tutorial, "_tipPhase19", "Tap Cell(3.1), then Cell(4.1): take the enemy king!");

            GameObject buttons = Obj("ButtonsPanel", root);
            TutorialButton("Shuffle", buttons, root, "OnClickShuffleButton");
            TutorialButton("Ready", buttons, root, "OnClickReadyButton");
            Set(tutorial, "_buttonsPanel", buttons);

            // The fireball panel, shown by Ready: its one spell and the highlight the tip puts on it.
            GameObject magic = BoardHidden(Obj("MagicPanel", root, typeof(MagicPanel)));
            GameObject fireball = TutorialButton("Fireball", magic, root, "OnClickFireballButton");
            MagicIcon icon = fireball.AddComponent<MagicIcon>();
            Set(icon, "_magicEffect", MagicEffect.Fireball);
            UISprite iconSprite = BoardSprite("Icon", fireball);
            iconSprite.spriteName = "Fireball_active";
            Set(icon, "_iconSprite", iconSprite);
            GameObject highlight = BoardHidden(Obj("Highlight", fireball, typeof(UISprite)));
            Set(icon, "_iconHighlightSprite", highlight.GetComponent<UISprite>());
            UISprite disabled = BoardHidden(Obj("IconDisabled", fireball, typeof(UISprite))).GetComponent<UISprite>();
            disabled.spriteName = "Fireball_inactive";
            Set(magic.GetComponent<MagicPanel>(), "_icons", new List<MagicIcon> { icon });
            Set(tutorial, "_magicPanel", magic);
            Set(tutorial, "_magicPanelComponent", magic.GetComponent<MagicPanel>());
            Set(tutorial, "_fireballIconSprite", iconSprite);
            Set(tutorial, "_fireballIconDisabledSprite", disabled);
            Set(tutorial, "_fireballButtonHighlight", highlight);

            GameObject tie = BoardHidden(Obj("TieDialog", root, typeof(DialogWindow)));
            Set(tie.GetComponent<DialogWindow>(), "dialogText", BoardLabel("Text", tie, "Tie! Choose your weapon"));
            TutorialButton("Scissors", tie, root, "OnClickScissorsWeapon");
            TutorialButton("Stone", tie, root, "OnClickStoneWeapon");
            TutorialButton("Paper", tie, root, "OnClickPaperWeapon");
            Set(tutorial, "_tieDialog", tie.GetComponent<DialogWindow>());

            GameObject match = Obj("SinglePlayerController", null, typeof(SinglePlayerController));
            SinglePlayerController controller = match.GetComponent<SinglePlayerController>();
            controller.enabled = false;
            Set(controller, "grid", grid);
            Set(tutorial, "_controller", controller);

            GameObject pause = Obj("PauseMenu", root);
            PlayboardCallButton("Surrender", pause, tutorial, "SurrenderButton", 1);
            GameObject sound = PlayboardCallButton("SoundButton", pause, controller, "SoundButton", 1, false);
            Set(controller, "_soundButtonForeground", BoardSprite("Foreground", sound));
            Set(controller, "_soundLabel", BoardLabel("Label", sound));
            GameObject music = PlayboardCallButton("MusicButton", pause, controller, "MusicButton", 1, false);
            Set(controller, "_musicButtonForeground", BoardSprite("Foreground", music));
            Set(controller, "_musicLabel", BoardLabel("Label", music));
            Set(tutorial, "_pauseMenuPannel", pause);
        }

        /// <summary>A hidden tip FIELD of the tutorial: its text and, when it waits for it, the Proceed button.</summary>
        private static void TutorialTip(GameObject root, TutorialSingleController tutorial, string field, string text, bool proceed = false)
        {
            GameObject tip = BoardHidden(Obj("Tip" + field.Substring("_tipPhase".Length), root));
            BoardLabel("Text", tip, text);
            if (proceed)
            {
                TutorialButton("Proceed", tip, root, "OnClickProceedButton");
            }
            Set(tutorial, field, tip);
        }

        /// <summary>A labelled button sending HANDLER to the tutorial's controller.</summary>
        private static GameObject TutorialButton(string name, GameObject parent, GameObject root, string handler)
        {
            GameObject button = Obj(name, parent, typeof(UIButtonMessage));
            PlayboardButton(button, root, handler);
            BoardLabel("Label", button, name);
            return button;
        }
    }
}
