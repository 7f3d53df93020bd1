/*
 * Builds the end-of-match and connection dialogs for an online match. The three result dialogs
 * each instantiate the DialogResultMatch prefab and set its avatar, audio, buttons, titles and
 * element layout. Each then starts a coin count from 0 to earnedMoney over 4 seconds. The two
 * internet-problem methods instead reconfigure a result dialog passed in by the caller. The
 * reconnect dialogs share one cached instance, so the opponent and player messages reuse the same
 * dialog and only swap its text.
 */
using System;
using Norveren.Event;
using UnityEngine;


public class OnlineFactoryUI
{
    //--------------------  CONST  --------------------
    public const int OFFSET_SCORE_INDICATOR = 30;
    /// <summary>
    /// These offsets are multiplied by Vector3.up or Vector3.right and passed to ControlElement.
    /// The score and coins elements move up by 30, the menu button moves right by 20 and the next
    /// button moves left by 20.
    /// </summary>
    public const int OFFSET_COINS_LABEL = 30;
    public const int OFFSET_MENU_BUTTON = 20;
    public const int OFFSET_NEXT_BUTTON = -20;
    //--------------------  PRIVATE FIELD  --------------------
    private Game.UI.Dialog _reconnectDialog;


    //--------------------  DIALOGS  --------------------
    public DialogResultMatch CreateWinDialog(int earnedMoney, EventCallback OnClickShareButton,
        EventCallback OnClickExitToMainMenu, EventCallback OnClickReplay)
    {
        // Resources.Load returns null when no asset exists at that path, and Instantiate then
        // throws. The as-cast gives null if the clone is not a GameObject.
        var dialogWin = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DialogResultMatch"), new Vector3(0, 0, -3), Quaternion.identity) as GameObject;

        var dialogResultMatch = dialogWin.GetComponent<DialogResultMatch>();

        dialogResultMatch.SetRaceAvatar(isPlayerWin: true);

        dialogResultMatch.SetWinLoseAudioClip(isPlayerWin: true);

        dialogResultMatch.ShowDialogWithScaling();

        // The bonus button is set only when earnedMoney is above zero; otherwise it keeps whatever
        // state the prefab has.
        _EnableEarnExtraMoneyButton(dialogResultMatch, earnedMoney, OnClickShareButton);

        // The replay callback goes on the Next button, labelled Replay, while the Replay button
        // itself is hidden with no callback.
        dialogResultMatch.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExitToMainMenu);
        dialogResultMatch.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        dialogResultMatch.SetButtonReplay(false, string.Empty, null);

        // Ids 4 and 6 get the score and coins offsets, id 2 gets false with a zero offset, and ids
        // 1 and 8 get the menu and next button offsets.
        dialogResultMatch.ControlElement(4, true, OFFSET_SCORE_INDICATOR * Vector3.up);
        dialogResultMatch.ControlElement(6, true, OFFSET_COINS_LABEL * Vector3.up);
        dialogResultMatch.ControlElement(2, false, Vector3.zero);

        dialogResultMatch.ControlElement(1, true, OFFSET_MENU_BUTTON * Vector3.right);
        dialogResultMatch.ControlElement(8, true, OFFSET_NEXT_BUTTON * Vector3.right);

        // The dialog's audio follows the music volume setting rather than the volume stored on the
        // prefab.
        dialogWin.GetComponent<AudioSource>().volume = SoundManager.GetInstanse().musicVolume;

        var you = Game.World.GetLang("You");
        dialogResultMatch.SetTextTitle(true, you);

        // GetLang keys are looked up exactly as written, leading spaces included, so "  Win" here
        // and " You" in the lose dialog are different keys from "Win" and "You".
        dialogResultMatch.SetTextSubTitile(true, Game.World.GetLang("  Win"));

        // Counts coins from 0 to earnedMoney over 4 seconds. All three result dialogs pass 0 as
        // the third argument.
        dialogResultMatch.ShowAnimatedScores(0, earnedMoney, 0, 4f);
        return dialogResultMatch;
    }

    /// <summary>
    /// Follows the same steps as CreateWinDialog. Only the avatar and audio flags are false and the
    /// title keys are " You" and "  Lost".
    /// </summary>
    public DialogResultMatch CreateLoseDialog(int earnedMoney, EventCallback OnClickShareButton, EventCallback OnClickExitToMainMenu,
        EventCallback OnClickReplay)
    {
        var dialogLose = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DialogResultMatch"), new Vector3(0, 0, -3), Quaternion.identity) as GameObject;

        var dialogResultMatch = dialogLose.GetComponent<DialogResultMatch>();

        dialogResultMatch.SetRaceAvatar(isPlayerWin: false);

        dialogResultMatch.SetWinLoseAudioClip(isPlayerWin: false);

        dialogResultMatch.ShowDialogWithScaling();

        _EnableEarnExtraMoneyButton(dialogResultMatch, earnedMoney, OnClickShareButton);

        dialogResultMatch.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExitToMainMenu);
        dialogResultMatch.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        dialogResultMatch.SetButtonReplay(false, string.Empty, null);

        dialogResultMatch.ControlElement(4, true, OFFSET_SCORE_INDICATOR * Vector3.up);
        dialogResultMatch.ControlElement(6, true, OFFSET_COINS_LABEL * Vector3.up);
        dialogResultMatch.ControlElement(2, false, Vector3.zero);

        dialogResultMatch.ControlElement(1, true, OFFSET_MENU_BUTTON * Vector3.right);
        dialogResultMatch.ControlElement(8, true, OFFSET_NEXT_BUTTON * Vector3.right);

        dialogLose.GetComponent<AudioSource>().volume = SoundManager.GetInstanse().musicVolume;

        var you = Game.World.GetLang(" You");
        dialogResultMatch.SetTextTitle(true, you);
        dialogResultMatch.SetTextSubTitile(true, Game.World.GetLang("  Lost"));

        dialogResultMatch.ShowAnimatedScores(0, earnedMoney, 0, 4f);
        return dialogResultMatch;
    }

    /// <summary>
    /// Differs from the other result dialogs: it uses z -1 instead of -3 and plays the
    /// opponent-left clip. It passes false for element 2 and leaves elements 1, 4, 6 and 8 without
    /// offsets.
    /// </summary>
    public DialogResultMatch CreateDialogOpponentLeaved(int earnedMoney, EventCallback OnClickShareButton, EventCallback OnClickExitToMainMenu,
        EventCallback OnClickReplay)
    {
        var prefab = Resources.Load("Prefabs/DialogResultMatch");
        var obj = UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 0f, -1f), Quaternion.identity) as GameObject;

        var dialogResultMatch = obj.GetComponent<DialogResultMatch>();

        dialogResultMatch.SetRaceAvatar(isPlayerWin: true);

        dialogResultMatch.SetOpponentLivedAudioClip();

        dialogResultMatch.ShowDialogWithScaling();

        obj.GetComponent<AudioSource>().volume = SoundManager.GetInstanse().musicVolume;

        dialogResultMatch.SetTextTitle(true, Game.World.GetLang("   You Win"));
        dialogResultMatch.SetTextSubTitile(true, Game.World.GetLang("\n Opponent \n Left"));

        dialogResultMatch.ControlElement(2, false, Vector3.up);

        _EnableEarnExtraMoneyButton(dialogResultMatch, earnedMoney, OnClickShareButton);

        dialogResultMatch.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExitToMainMenu);
        dialogResultMatch.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        dialogResultMatch.SetButtonReplay(false, string.Empty, null);
        dialogResultMatch.ShowAnimatedScores(0, earnedMoney, 0, 4f);
        return dialogResultMatch;
    }

    /// <summary>
    /// Listeners are attached by event name, so these names must match what the NotInternet dialog
    /// dispatches, spelling included.
    /// </summary>
    public Game.UI.Dialog CreateDialogNoInternet(EventCallback _OnClickExitButtonDialogNoInternet,
        EventCallback OnClickSettingsButton)
    {
        Game.UI.Dialog dialog = Game.UI.Dialog.CreateInstance("NotInternet");

        dialog.SetText(Game.World.GetLang("No internet connection.\nPlease check your\ninternet connection\nand try again."));
        dialog.AddListener("on_click_exit_imternet_dialog", _OnClickExitButtonDialogNoInternet);
        dialog.AddListener("on_click_settings", OnClickSettingsButton);

        return dialog;
    }


    /// <summary>
    /// Reworks a dialog already built by one of the result methods. It hides the title, sets the
    /// subtitle with a third argument of 20 and passes true for element 3. It differs from
    /// SetParametersDialogOpponentInternetProblem only in the subtitle key.
    /// </summary>
    public void SetParametersDialogPlayerInternetProblem(DialogResultMatch winDialog, int earnedMoney,
            EventCallback OnClickShareButton, EventCallback OnClickExitToMainMenu, EventCallback OnClickReplay)
    {
        _EnableEarnExtraMoneyButton(winDialog, earnedMoney, OnClickShareButton);

        winDialog.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExitToMainMenu);
        winDialog.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        winDialog.SetButtonReplay(false, string.Empty, null);
        winDialog.SetTextTitle(false, string.Empty);
        Debug.Log("SetSubTitle");
        winDialog.SetTextSubTitile(true, Game.World.GetLang("\n You\n have internet\n problems"), 20);
        winDialog.ControlElement(3, true, Vector3.zero);
    }

    public void SetParametersDialogOpponentInternetProblem(DialogResultMatch winDialog, int earnedMoney,
            EventCallback OnClickShareButton, EventCallback OnClickExitToMainMenu, EventCallback OnClickReplay)
    {
        _EnableEarnExtraMoneyButton(winDialog, earnedMoney, OnClickShareButton);

        winDialog.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExitToMainMenu);
        winDialog.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        winDialog.SetButtonReplay(false, string.Empty, null);
        winDialog.SetTextTitle(false, string.Empty);
        Debug.Log("SetSubTitle");
        winDialog.SetTextSubTitile(true, Game.World.GetLang(" Looks like\n opponent\n has internet\n problems"), 20);
        winDialog.ControlElement(3, true, Vector3.zero);
    }

    /// <summary>
    /// _IsExistObject uses Unity's object equality, so a cached dialog that has since been
    /// destroyed counts as missing and a new one is made. Otherwise the cached dialog only has its
    /// text replaced.
    /// </summary>
    public Game.UI.Dialog CreateReconnectOpponentDialog()
    {
        if (!_IsExistObject(_reconnectDialog))
        {
            _reconnectDialog = Game.UI.Dialog.CreateInstance("Reconnect");
        }

        var text = Game.World.GetLang("Opponent has internet problems. Trying to reconnect");
        _reconnectDialog.SetText(text);

        return _reconnectDialog;
    }

    public Game.UI.Dialog CreateDialogExit(EventCallback OnClickButtonYesDialogExit)
    {
        Game.UI.Dialog dialog = Game.UI.Dialog.CreateInstance("Exit");

        // The text is set directly, without GetLang, unlike the other dialog texts in this class.
        dialog.SetText("Leave Battle?");
        dialog.AddListener("on_click_yes", OnClickButtonYesDialogExit);

        return dialog;
    }

    /// <summary>
    /// Shares _reconnectDialog with CreateReconnectOpponentDialog, so calling both leaves one
    /// dialog holding whichever text was set last.
    /// </summary>
    public Game.UI.Dialog CreateReconnectPlayerDialog()
    {
        if (!_IsExistObject(_reconnectDialog))
        {
            _reconnectDialog = Game.UI.Dialog.CreateInstance("Reconnect");
        }

        var text = Game.World.GetLang("You have internet problems. Trying to reconnect");
        _reconnectDialog.SetText(text);

        return _reconnectDialog;
    }


    //--------------------  COMMON METHODS  --------------------

    private void _EnableEarnExtraMoneyButton(DialogResultMatch dialog, int earnedMoney, EventCallback OnClickShareButton)
    {
        // Zero or negative earnings leave the bonus button untouched.
        if (earnedMoney > 0)
        {
            dialog.SetButtonBonus(true, Game.World.GetLang("Earn 2x BONUS"), OnClickShareButton);
        }
    }

    /// <summary>
    /// Taking UnityEngine.Object makes the comparison use Unity's overloaded operator, which treats
    /// destroyed objects as null.
    /// </summary>
    private bool _IsExistObject(UnityEngine.Object obj)
    {
        return obj != null;
    }
}
