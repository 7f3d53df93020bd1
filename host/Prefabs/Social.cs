// Prefab table: the social prefabs: the platform panel, the friends' list row, the invite service, the
// three-by-three board played while waiting for a friend, and the ranking panel's parts.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// The platform panel: its buttons are SimpleButtons named after the controller's handlers
        /// ("OnClick" + name); the ranking panel rewires them by these names.
        /// </summary>
        [Prefab("Prefabs/SwitchSocialPlatformAndroidDialog", "Prefabs/SwitchSocialPlatform")]
        private static GameObject SocialSwitchPlatform()
        {
            GameObject root = Obj("SwitchSocialPlatform", null, typeof(SwitchSocialPlatformComponent));
            BoardLabel("Title", root, "Choose your social network");
            foreach (string name in new[] { "Facebook", "GooglePlus", "GameCenter", "ReturnButtonAccountWindow", "ExitAccountButton" })
            {
                BoardLabel("Label", Obj(name, root, typeof(SimpleButton)), name);
            }
            return root;
        }

        /// <summary>A friend's row: the name, the photo, the button effects and the shading sprite of every other row.</summary>
        [Prefab("Prefabs/FriendsChapterList")]
        private static GameObject SocialFriendsListItem()
        {
            GameObject root = Obj("Friend", null, typeof(BoxCollider), typeof(UIButton), typeof(UIButtonOffset), typeof(UIButtonScale), typeof(FriendsListItemComponent));
            FriendsListItemComponent item = root.GetComponent<FriendsListItemComponent>();
            item.label = BoardLabel("Name", root);
            item.photo = Obj("Photo", root, typeof(UITexture)).GetComponent<UITexture>();
            BoardHidden(Obj("Sprite", root, typeof(UISprite)));
            return root;
        }

        /// <summary>The invite server's client; its address comes from GAME_INVITE_SERVER ("127.0.0.1:2011" by default).</summary>
        [Prefab("Prefabs/InviteService")]
        private static GameObject SocialInviteService()
        {
            GameObject root = Obj("InviteService", null);
            Game.InviteServiceSceneComponent service = root.AddComponent<Game.InviteServiceSceneComponent>();
            string[] server = (Environment.GetEnvironmentVariable("GAME_INVITE_SERVER") ?? "127.0.0.1:2011").Split(':');
            service.hostURL = server[0];
            service.port = int.Parse(server[1]);
            return root;
        }

        /// <summary>Three by three cells, each with its cross and nought, and the label of a round's end.</summary>
        [Prefab("TicTacToeBoard")]
        private static GameObject SocialTicTacToeBoard()
        {
            GameObject root = Obj("TicTacToeBoard", null, typeof(TicTacGameComponent));
            Set(root.GetComponent<TicTacGameComponent>(), "infoLabel", BoardHidden(BoardLabel("Info", root).gameObject).GetComponent<UILabel>());
            for (int x = 1; x <= 3; x++)
            {
                for (int y = 1; y <= 3; y++)
                {
                    GameObject cell = Obj("Gomoku(" + x + "." + y + ")", root, typeof(GomokuCell));
                    cell.GetComponent<GomokuCell>().coordinates = new Vector2(x, y);
                    BoardHidden(BoardLabel("X", cell, "X at " + x + "." + y).gameObject);
                    BoardHidden(BoardLabel("O", cell, "O at " + x + "." + y).gameObject);
                }
            }
            return root;
        }

        /// <summary>
        /// The ranking in the main menu's statistics panel (SLIDING): the panels' parent, the
        /// loading and info texts, the login and invite buttons (hidden until the code shows them),
        /// and the platform login that InviteFriendsInStatisticComponent adds.
        /// </summary>
        private static void SocialRanking(BottomSlidingPanelComponent sliding)
        {
            GameObject root = Obj("Statistic", sliding.gameObject, typeof(StatisticComponent), typeof(InviteFriendsInStatisticComponent));
            StatisticComponent statistic = root.GetComponent<StatisticComponent>();
            statistic.slidingPanel = sliding;
            statistic.parentStatisticPanels = Obj("Panels", root).transform;
            statistic.preloader = BoardHidden(Obj("Preloader", root));
            statistic.loadingAnimation = Obj("LoadingAnimation", statistic.preloader, typeof(UISprite));
            statistic.preloaderLabel = BoardLabel("LoadingLabel", statistic.preloader, "Loading...");
            statistic.infoLabel = BoardHidden(BoardLabel("Info", root).gameObject).GetComponent<UILabel>();
            statistic.loginButton = BoardHidden(Obj("LoginButton", root, typeof(UIButtonMessage)));
            PlayboardButton(statistic.loginButton, root, "OnClickLoginButton");
            BoardLabel("Label", statistic.loginButton, "Login");
            statistic.inviteButton = BoardHidden(Obj("InviteButton", root, typeof(UIButtonMessage)));
            PlayboardButton(statistic.inviteButton, root, "OnClickInviteButton");
            BoardLabel("Label", statistic.inviteButton, "Invite friends");
        }

        [Prefab("Prefabs/StatisticHeaderPanel")]
        private static GameObject SocialStatisticHeaderPanel()
        {
            GameObject root = Obj("StatisticHeaderPanel", null);
            Obj("Grid", root, typeof(UIGrid));
            return root;
        }

        /// <summary>A tab: its label and its sprite, whose atlas has a picture for each tab.</summary>
        [Prefab("Prefabs/StatisticHeaderItem")]
        private static GameObject SocialStatisticHeaderItem()
        {
            GameObject root = Obj("StatisticHeaderItem", null, typeof(BoxCollider), typeof(StatisticHeaderItemComponent));
            StatisticHeaderItemComponent item = root.GetComponent<StatisticHeaderItemComponent>();
            item.sprite = BoardSprite("Sprite", root);
            item.sprite.atlas = Obj("Atlas", root, typeof(UIAtlas)).GetComponent<UIAtlas>();
            item.sprite.atlas.spriteNames.AddRange(new[] { "money", "win_cnt", "lose_cnt", "win_cnt/lose_cnt" });
            item.label = BoardLabel("Label", root);
            return root;
        }

        [Prefab("Prefabs/StatisticPanel")]
        private static GameObject SocialStatisticPanel()
        {
            GameObject root = Obj("StatisticPanel", null, typeof(UIPanel), typeof(UIDraggablePanel));
            Obj("Grid", root, typeof(UIGrid));
            return root;
        }

        /// <summary>A row: the medal and the place, the avatar, the name and the value.</summary>
        [Prefab("Prefabs/StatisticItem")]
        private static GameObject SocialStatisticItem()
        {
            GameObject root = Obj("StatisticItem", null, typeof(BoxCollider), typeof(StatisticItemComponent));
            StatisticItemComponent item = root.GetComponent<StatisticItemComponent>();
            BoardSprite("MedalSprite", root);
            BoardLabel("MedalLbel", root);
            item.avatar = Obj("Avatar", root, typeof(UITexture)).GetComponent<UITexture>();
            item.namePlayer = BoardLabel("Name", root);
            item.valueRaiting = BoardLabel("Value", root);
            item.background = BoardSprite("Background", root);
            return root;
        }
    }
}
