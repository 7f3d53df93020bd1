// Prefab table: the prefabs every scene shares (the preloader, the dialogs, the notification and the toast).
using System;
using Game.UI;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        [Prefab("Prefabs/Preloader")]
        private static GameObject CommonPreloader()
        {
            // The Preloader gets two label children, for its text and its dots, and a bare
            // PreloaderPanel object; it is set into its private fields by name.
            GameObject root = Obj("Preloader", null, typeof(Preloader));
            Preloader preloader = root.GetComponent<Preloader>();
            Set(preloader, "_preloaderText", Obj("PreloaderText", root, typeof(UILabel)).GetComponent<UILabel>());
            Set(preloader, "_preloaderDots", Obj("PreloaderDots", root, typeof(UILabel)).GetComponent<UILabel>());
            Set(preloader, "_preloaderPanel", Obj("PreloaderPanel", root));
            return root;
        }

        // Game.UI.Dialog.CreateInstance(type) loads "Prefabs/<type>Dialog"; its buttons send the dialog's handlers.
        [Prefab("Prefabs/ExitDialog")]
        private static GameObject CommonExitDialog()
        {
            // The Yes and No buttons are created after Message and Background, in this order, and
            // each sends its handler to the dialog root.
            return DialogPrefab("ExitDialog", ("Yes", "OnClickButtonYesDialogExit"), ("No", "OnClickButtonNoDialogExit"));
        }

        [Prefab("Prefabs/SaveEditorLevelDialog")]
        private static GameObject CommonSaveEditorLevelDialog()
        {
            // This reuses the exit dialog's handler names, so its Yes and No send the same
            // messages as ExitDialog's, here to this dialog's root.
            GameObject dialog = DialogPrefab("SaveEditorLevelDialog", ("Yes", "OnClickButtonYesDialogExit"), ("No", "OnClickButtonNoDialogExit"));
            // The lookup relies on DialogPrefab naming its label child "Message"; were it renamed,
            // Find would return null and GetComponent would throw.
            dialog.transform.Find("Message").GetComponent<UILabel>().text = "Save changes?";
            return dialog;
        }

        [Prefab("Prefabs/NotInternetDialog")]
        private static GameObject CommonNotInternetDialog()
        {
            GameObject root = DialogPrefab("NotInternetDialog", ("Close", "OnClickExitButtonInternetDialog"), ("Settings", "OnClickSettingsButtonInternetDialog"));
            // The line breaks stay in the label, and `look` prints them as spaces, so this shows
            // as one line there.
            root.transform.Find("Message").GetComponent<UILabel>().text = "No internet connection.\nPlease check your\ninternet connection\nand try again.";
            return root;
        }

        [Prefab("Prefabs/ErrorDialog")]
        private static GameObject CommonErrorDialog()
        {
            return DialogPrefab("ErrorDialog", ("Close", "OnClickHome"));
        }

        [Prefab("Prefabs/NoFriendsDialog")]
        private static GameObject CommonNoFriendsDialog()
        {
            // There are three buttons, Invite, SwitchPlatform and Close, with the handler names
            // kept as the receiving code spells them.
            GameObject root = DialogPrefab("NoFriendsDialog", ("Invite", "OnClickInviteButton"), ("SwitchPlatform", "OnClickSwitchPlatworm"), ("Close", "OnClickHome"));
            root.transform.Find("Message").GetComponent<UILabel>().text = "None of your friends plays yet. Invite them!";
            return root;
        }

        [Prefab("Prefabs/InviteFriendsDialog")]
        private static GameObject CommonInviteFriendsDialog()
        {
            GameObject root = DialogPrefab("InviteFriendsDialog", ("Yes", "OnClickYes"), ("No", "OnClickNo"));
            // The extra component sits on the root that the Yes and No buttons target, so it can
            // receive OnClickYes and OnClickNo.
            root.AddComponent<InviteDialogSceneComponent>();
            return root;
        }

        [Prefab("Prefabs/ReconnectDialog")]
        private static GameObject CommonReconnectDialog()
        {
            // With no buttons the params array is empty and the loop adds nothing, so only Message
            // and Background are built.
            return DialogPrefab("ReconnectDialog");
        }

        // The boss and tower tips: the continue button is found as the dialog's OnClickListenerComponent.
        [Prefab("Prefabs/TutorialDialog")]
        private static GameObject CommonTutorialDialog()
        {
            GameObject root = DialogPrefab("TutorialDialog");
            // Continue is added after Message and Background and is the only child carrying
            // OnClickListenerComponent.
            Obj("Continue", root, typeof(OnClickListenerComponent));
            return root;
        }

        [Prefab("Prefabs/NotificationDialog")]
        private static GameObject CommonNotificationDialog()
        {
            // This is not built through DialogPrefab, so it has no Dialog component and no
            // Background child, only the Message label.
            GameObject root = Obj("NotificationDialog", null, typeof(NotificationDialog));
            Obj("Message", root, typeof(UILabel)).GetComponent<UILabel>().text = "Daily task completed!";
            return root;
        }

        [Prefab("ToastNotification")]
        private static GameObject CommonToastNotification()
        {
            GameObject root = Obj("ToastNotification", null, typeof(ToastNotification));
            ToastNotification toast = root.GetComponent<ToastNotification>();
            // The panel is added to the root itself rather than to a child, so the toast's panel
            // and its root are one object.
            Set(toast, "_panel", root.AddComponent<UIPanel>());
            Set(toast, "_label", Obj("Message", root, typeof(UILabel)).GetComponent<UILabel>());
            Set(toast, "_background", Obj("Background", root, typeof(UISprite)).GetComponent<UISprite>());
            return root;
        }

        /// <summary>A Game.UI.Dialog with its message label, its background and buttons sending the named handlers to it.</summary>
        private static GameObject DialogPrefab(string name, params (string button, string handler)[] buttons)
        {
            // Each dialog's root carries Dialog, and every child made below hangs directly under
            // it.
            GameObject root = Obj(name, null, typeof(Dialog));
            Dialog dialog = root.GetComponent<Dialog>();
            Set(dialog, "messageLabel", Obj("Message", root, typeof(UILabel)).GetComponent<UILabel>());
            Set(dialog, "_fullscreenBackground", Obj("Background", root, typeof(UISprite)).GetComponent<UISprite>());
            // Each tuple pairs a child object's name with the handler its tap sends, and the
            // buttons are created in argument order.
            foreach ((string button, string handler) in buttons)
            {
                UIButtonMessage message = Obj(button, root, typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
                // The button's target is the dialog root, not the button, so handlers run on the
                // dialog's components.
                message.target = root;
                message.functionName = handler;
            }
            return root;
        }
    }
}
