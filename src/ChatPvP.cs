/*
 * Runs chat for an online match. After on_start_game it waits three seconds, shows a greeting in
 * the opponent bubble and sets the inherited isAvaliable flag that gates every player action.
 * Phrases and typed lines go through SendMessage, which looks each one up with Game.World.GetLang
 * and hands the result to the controller's server interactor. They are also shown in the player's
 * own bubble. OnReceiveChatMessage is the entry for incoming text and shows it in the opponent
 * bubble.
 */
using UnityEngine;



public class ChatPvP : Chat
{
    public const string DEFAULT_MESSAGE = "";
    public const string START_CHAT_MESSAGE = "Hello! Click on your avatar to send a message";

    public const float DELAY_SEND_START_MESSAGE = 3f;

    public GameObject opponentChat;
	public GameObject playerChat;

    [SerializeField]
	private GameObject _chatPhrazesWindow;

	[SerializeField]
    private GameObject _chatPhrazesWindowBackGround;

    [SerializeField]
	private GameObject _myChatMessageWindow;

	private UIInput _input;

    private Vector3 _chatDialogNormalSize;
    private Vector3 _opponentChatNormalSize;
    private float _scalingDuration = 0.5f;

	//-----------------------------------------------------------------------

	public override void OnInit ()
	{
		// Caches the input and the normal bubble scales that every show tween returns to, so this
		// must run before any message is displayed.
		_input = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
        _chatDialogNormalSize = _myChatMessageWindow.transform.localScale;
        _opponentChatNormalSize = opponentChat.transform.localScale;
	}

	public override void OnStart ()
	{
		// This must precede AddListener, since base.OnStart is what fills controller.
		base.OnStart ();
        controller.AddListener("on_start_game", OnStartPvpGame);
    }

    //------------------------ВИКЛИКАЄМО НА ПОЧАТКУ ГРИ-------

    private void OnStartPvpGame(Norveren.Event.GameEvent evt)
    {
        this.Invoke("_SendStartChatMessage", DELAY_SEND_START_MESSAGE);
    }

    public void _SendStartChatMessage()
    {
        _ShowOpponentMessage(START_CHAT_MESSAGE);
        isAvaliable = true;
    }

    public override void SendMessage (string message)
    {
        // Only the transmitted text is translated; the local bubble shown afterwards gets the
        // untranslated phrase. The cast throws unless the scene controller is an
        // OnlinePlayerController.
        message = Game.World.GetLang(message);
        ((OnlinePlayerController)controller).serverInteractor.SendMessageChat(message);
    }

    //--------------чат опонента-----------------

    public void OnClickAvatarOpponent()
    {
        opponentChat.SetActive(false);
        UILabel chatLabel = opponentChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
        chatLabel.text = string.Empty;
    }


	//--------------чат гравця-------------------
	
	public void OnClickAvatarPlayer()
    {
        if (!isAvaliable) { return; }

        // Hides the player's bubble at once and drops its pending two-second hide, then flips the
        // phrase window and its background each on its own state.
        _DisableMyMessageWindow();
        this.CancelInvoke("_DisableMyMessageWindow");
        if(_chatPhrazesWindow != null)
        {
            _chatPhrazesWindow.SetActive(!_chatPhrazesWindow.activeSelf);
            _chatPhrazesWindowBackGround.SetActive(!_chatPhrazesWindowBackGround.activeSelf);
        }
    }

    public void OnClickSendChatMessage(string message)
    {
        if (!isAvaliable) { return; }

        if (message == string.Empty) { return; }

		UIInput txt = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
		txt.selected = false;

        UILabel txt2 = playerChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
        string mes = message;
        txt2.text = string.Empty;

        SendMessage(mes);
		// Unsubscribing here makes every typed message need a fresh click on the Chat phrase,
		// which re-adds this handler.
		_input.onSubmit -= OnClickSendChatMessage;
		_ShowPlayerMessage(mes);
    }

    private void _ShowPlayerMessage(string message) {
        UILabel cameraLabel = _myChatMessageWindow.transform.FindChild("LabelChat").GetComponent<UILabel>();
        cameraLabel.text = message;
        _myChatMessageWindow.SetActive(true);
        // Scale 0.001 is the start of a spring pop to _chatDialogNormalSize over half a second,
        // run on unscaled time.
        _myChatMessageWindow.transform.localScale = Vector3.one * 0.001f;
        iTween.ScaleTo(_myChatMessageWindow, iTween.Hash("scale", _chatDialogNormalSize, "time", _scalingDuration, "easetype", iTween.EaseType.spring, "ignoretimescale", true));
        this.Invoke("_DisableMyMessageWindow", 2f);
    }

    //--------------------------------------------

	private void _ShowOpponentMessage(string message){
		UILabel chatLabel = opponentChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
		chatLabel.text = message;
		opponentChat.SetActive(true);
        opponentChat.transform.localScale = Vector3.one * 0.001f;
        iTween.ScaleTo(opponentChat, iTween.Hash("scale", _opponentChatNormalSize, "time", _scalingDuration, "easetype", iTween.EaseType.spring, "ignoretimescale", true));
        // The opponent bubble clears its text and hides after four seconds, twice as long as the
        // player's.
        this.Invoke("_DisableOpponentChatMessage", 4);
	}

    private void _DisableMyMessageWindow()
    {
        _myChatMessageWindow.SetActive(false);
    }

	/// <summary>
	/// Incoming chat text enters here and is shown the same way as the greeting.
	/// </summary>
	public void OnReceiveChatMessage(string message)
    {
		_ShowOpponentMessage (message);
	}

    private void _DisableOpponentChatMessage ()
    {
        UILabel chatLabel = opponentChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
        opponentChat.SetActive(false);
        chatLabel.text = string.Empty;
    }

	//-------------------фрази------------------
	
	public void OnClickPhrazeButton(string phraze)
    {
        if (!isAvaliable) { return; }

		// The literal "Chat" opens free typing instead of being sent; any other phrase is sent and
		// shown as given.
		if(phraze == "Chat"){

			_AddInputListener();

			UIInput txt = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
			txt.selected = true;
			_DisableChatPhrazesWindow();

		}else{

			_DisableChatPhrazesWindow();
			SendMessage(phraze);
            _ShowPlayerMessage(phraze);
		}
	}

	private void _DisableChatPhrazesWindow(){
		_chatPhrazesWindow.SetActive(false);
        _chatPhrazesWindowBackGround.SetActive(false);
	}

	//---------------------------------------------

	private void _AddInputListener(){
		_input = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
		// This pairs with the removal in OnClickSendChatMessage; each call here adds another
		// subscription.
		_input.onSubmit += OnClickSendChatMessage;
	}

	//---------------------------------------------
}
