// Scene table: FriendsMobile, the friends of the player's social account, to play with or to invite.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// The controller with its two grids (the parents are what the code shows and hides: the
        /// friends in the game first, the others hidden), the invite button and its label holder, and
        /// the note shown when no account is logged in. The platform panel is the controller's own
        /// prefab instance.
        /// </summary>
        [Scene("FriendsMobile")]
        private static void FriendsMobile()
        {
            GameObject root = Obj("FriendsSceneController", null, typeof(UIRoot), typeof(FriendsSceneController));
            FriendsSceneController controller = root.GetComponent<FriendsSceneController>();
            Obj("Anchor", root);
            controller.friendsInGameGrid = Obj("Grid", Obj("FriendsInGame", root, typeof(UIPanel)), typeof(UIGrid)).GetComponent<UIGrid>();
            controller.friendsNotInGameGrid = Obj("Grid", BoardHidden(Obj("FriendsNotInGame", root, typeof(UIPanel))), typeof(UIGrid)).GetComponent<UIGrid>();
            controller.inviteButton = BoardHidden(Obj("InviteButton", root, typeof(UIButtonMessage)));
            PlayboardButton(controller.inviteButton, root, "OnClickInviteButton");
            BoardLabel("Label", controller.inviteButton, "Invite friends");
            controller.inviteFriendsLabelHolder = BoardHidden(Obj("InviteFriendsLabelHolder", root));
            BoardLabel("Label", controller.inviteFriendsLabelHolder, "Invite your friends to the game");
            Set(controller, "_notifyNoAccount", BoardHidden(BoardLabel("NotifyNoAccount", root, "Log in to a social network to play with your friends").gameObject).GetComponent<UILabel>());
        }
    }
}
