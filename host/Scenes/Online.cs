// Scene table: OnlinePlayboardMobile, a match against another player through the game server, and
// MultiplayerEmulatorMobile, the arena's match against the AI when no player comes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// The controller's object (with its camera for the toasts, the server link and the
        /// reconnector), the board with its 6x7 cells, the chat with its phrases, the spell panels,
        /// the timer, the tie and error windows, the loading panel and the buttons. The game server's
        /// address comes from GAME_SERVER ("127.0.0.1:2010" by default).
        /// </summary>
        [Scene("OnlinePlayboardMobile")]
        private static void OnlinePlayboardMobile()
        {
            Camera camera = PlayboardCommon();
            Obj("FightAnimationWrapper", null);
            GameObject root = Obj("OnlinePlayerController", null, typeof(Camera), typeof(OnlinePlayerController), typeof(ReconnectorComponent));
            OnlinePlayerController controller = root.GetComponent<OnlinePlayerController>();
            string[] server = (Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:2010").Split(':');
            Set(controller, "hostURL", server[0]);
            Set(controller, "port", int.Parse(server[1]));

            ObjectFitSizeToCamera scaler;
            Grid grid = PlayboardBoard(root, camera, ObjectFitSizeToCamera.ScaleMode.modeOnlinePlayer, Grid.modeScaleUnit.scaleUnitOnlinePlayer, out scaler);
            Set(controller, "_grid", grid);
            Set(controller, "_scaler", scaler);
            // The arena's board is part of the scene: the grid takes its cells from its children.
            for (int row = 1; row <= 6; row++)
            {
                for (int column = 1; column <= 7; column++)
                {
                    GameObject cell = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Cell"));
                    cell.name = "Cell(" + column + "." + row + ")";
                    cell.transform.parent = grid.transform;
                    cell.transform.localPosition = new Vector3((column - 4f) * grid.scale, (3.5f - row) * grid.scale, 0f);
                    cell.transform.localScale = Vector3.one * grid.scale;
                    cell.GetComponent<Cell>().coordinates = new Vector2(column, row);
                }
            }

            Set(controller, "_starGrid", PlayboardStars(root));

            GameObject magic = Obj("MagicPanel", root);
            OnlineMagicPanel("IronMagicPanel", magic, root, "TestButton_Fireball", "FireBallCount", MagicEffect.Fireball, "OnClickFireballButton");
            OnlineMagicPanel("PapirusMagicPanel", magic, root, "TestButton_Lightning", "LightningCount", MagicEffect.Lightning, "OnClickLightningButton");
            controller.magicPanel = magic;

            Set(controller, "_beforeStartButtonPanel", PlayboardBeforeButtons(root, controller));
            controller.passButton = BoardHidden(PlayboardCallButton("Pass", root, controller, "PassButton", 1));
            PlayboardCallButton("Surrender", root, controller, "SurrenderButton", 1);
            Set(controller, "_pressReadyNotify", PlayboardNotify(root));
            controller.tiePanel = PlayboardTie(root, controller);

            GameObject error = BoardHidden(Obj("ErrorDialog", root, typeof(DialogWindow)));
            Set(error.GetComponent<DialogWindow>(), "dialogText", BoardLabel("Text", error));
            controller.errorDialog = error.GetComponent<DialogWindow>();

            GameObject loading = Obj("LoadingPanel", root);
            Obj("LoadingAnimation", loading, typeof(UISprite));
            Set(controller, "loadingPanelLabel", BoardLabel("Label", loading, "Searching for an opponent..."));
            controller.loadingPanel = loading;

            controller.timerSprite = PlayboardTimer(root);

            controller.spriteSoundButton = BoardSprite("Foreground", PlayboardCallButton("SoundButton", root, controller, "SoundButton", 1, false));
            controller.spriteMusicButton = BoardSprite("Foreground", PlayboardCallButton("MusicButton", root, controller, "MusicButton", 1, false));

            Set(controller, "pauseMovingPanel", PlayboardPause(root, controller));

            Set(controller, "backgroundImage", Obj("Background", root, typeof(UITexture)).GetComponent<UITexture>());
            GameObject scores = Obj("ScoresIndicator", root, typeof(ScoresIndicator));
            scores.GetComponent<ScoresIndicator>().scoresLabel = BoardLabel("Coins", scores);

            // The chat: a tap on the player's avatar opens the phrases; "Chat" opens the typed line.
            ChatPvP chat = Obj("Chat", root, typeof(ChatPvP)).GetComponent<ChatPvP>();
            OnlineChat(chat, chat.gameObject);
            Set(controller, "_chat", chat);
            Set(controller, "_playerAvatar", OnlineAvatar("PlayerAvatar", root, chat.gameObject, "OnClickAvatarPlayer"));
            Set(controller, "_opponentAvatar", OnlineAvatar("OpponentAvatar", root, chat.gameObject, "OnClickAvatarOpponent"));
            Set(controller, "_playerName", BoardLabel("PlayerName", root));
            Set(controller, "_opponentName", BoardLabel("OpponentName", root));
        }

        /// <summary>
        /// The arena's fallback: the campaign's match scene with its controller playing the AI, and
        /// the chat made for it.
        /// </summary>
        [Scene("MultiplayerEmulatorMobile")]
        private static void MultiplayerEmulatorMobile()
        {
            GameObject root = Playboard(typeof(SinglePlayerController));
            ChatEmulator chat = Obj("Chat", root, typeof(ChatEmulator)).GetComponent<ChatEmulator>();
            OnlineChat(chat, chat.gameObject);
            OnlineAvatar("PlayerAvatar", root, chat.gameObject, "OnClickAvatarPlayer");
            OnlineAvatar("OpponentAvatar", root, chat.gameObject, "OnClickAvatarOpponent");
        }

        /// <summary>The bubbles and the phrase window of a chat (ChatPvP or ChatEmulator, which have the same fields).</summary>
        private static void OnlineChat(Chat chat, GameObject parent)
        {
            GameObject player = Obj("PlayerChat", parent);
            Obj("LabelChat", player, typeof(UILabel), typeof(UIInput));
            GameObject opponent = BoardHidden(Obj("OpponentChat", parent));
            BoardLabel("LabelChat", opponent);
            GameObject mine = BoardHidden(Obj("MyChatMessage", parent));
            BoardLabel("LabelChat", mine);
            GameObject phrases = BoardHidden(Obj("ChatPhrases", parent));
            foreach (string phrase in new[] { "Hello!", "Good luck!", "Well played!", "Chat" })
            {
                GameObject button = Obj("Phrase" + phrase.Replace(" ", "").Replace("!", ""), phrases, typeof(OnClickChatPhrazesButton));
                Set(button.GetComponent<OnClickChatPhrazesButton>(), "_phrazeInCurrentButton", phrase);
                BoardLabel("Label", button, phrase);
            }
            Set(chat, "opponentChat", opponent);
            Set(chat, "playerChat", player);
            Set(chat, "_chatPhrazesWindow", phrases);
            Set(chat, "_chatPhrazesWindowBackGround", BoardHidden(Obj("ChatPhrasesBackground", parent, typeof(UISprite))));
            Set(chat, "_myChatMessageWindow", mine);
        }

        /// <summary>An avatar picture; a tap on it sends HANDLER to the chat.</summary>
        private static UITexture OnlineAvatar(string name, GameObject parent, GameObject chat, string handler)
        {
            GameObject avatar = Obj(name, parent, typeof(UITexture), typeof(UIButtonMessage));
            PlayboardButton(avatar, chat, handler);
            return avatar.GetComponent<UITexture>();
        }

        /// <summary>A spell panel as OnlineHandlerMagic finds it: the race's kill spell, freeze and teleport, each with its count and loading animation.</summary>
        private static void OnlineMagicPanel(string name, GameObject parent, GameObject controller, string killButton, string killCount, MagicEffect killEffect, string killHandler)
        {
            GameObject panel = BoardHidden(Obj(name, parent, typeof(MagicPanel)));
            List<MagicIcon> icons = new List<MagicIcon>();
            foreach ((string button, string count, MagicEffect effect, string handler) in new[]
            {
                (killButton, killCount, killEffect, killHandler),
                ("TestButton_Freeze", "FreezeCount", MagicEffect.Freeze, "OnClickFreezeButton"),
                ("TestButton_Teleport", "TeleportCount", MagicEffect.Teleport, "OnClickTeleportAllyUnitButton")
            })
            {
                icons.Add(PlayboardSpellButton(panel, controller, button, count, effect, handler));
            }
            Set(panel.GetComponent<MagicPanel>(), "_icons", icons);
        }
    }
}
