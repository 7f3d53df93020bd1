/*
 * Drives the two chat bubbles of a match. When the controller raises on_start_game, it waits three
 * seconds, shows a greeting in the opponent bubble and only then accepts player input. Clicking
 * the player's avatar opens a phrase window. A phrase button shows that phrase in the player's
 * bubble, while the special Chat button wires the text input so a submitted line is shown the same
 * way. Bubbles pop in with a spring tween to scales cached in OnInit and hide on a timer.
 */
using UnityEngine;

public class ChatEmulator : Chat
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

    /// <summary>
    /// Read in OnInit, and every show tween grows back to these, so OnInit must run before any
    /// bubble appears or the tween targets a zero scale.
    /// </summary>
    private Vector3 _chatDialogNormalSize;
    private Vector3 _opponentChatNormalSize;
    private float _scalingDuration = 0.5f;

    private bool _isAvaliable;
    public bool IsAvaliable
    {
        get { return _isAvaliable; }
        set { _isAvaliable = value; }
    }

    //-----------------------------------------------------------------------

    public override void OnInit ()
    {
        _input = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
        _chatDialogNormalSize = _myChatMessageWindow.transform.localScale;
        _opponentChatNormalSize = opponentChat.transform.localScale;
    }

    public override void OnStart ()
    {
        // The base call comes first because it fills controller, which the listener registration
        // needs.
        base.OnStart ();
		controller.AddListener("on_start_game", OnStartPvpGame);
    }

    //------------------------ВИКЛИКАЄМО НА ПОЧАТКУ ГРИ-------

    private void OnStartPvpGame(Norveren.Event.GameEvent evt)
    {
        // Invoke finds the method by its name string, so renaming _SendStartChatMessage breaks
        // this delayed call without a compile error.
        this.Invoke("_SendStartChatMessage", DELAY_SEND_START_MESSAGE);
    }

    public void _SendStartChatMessage()
    {
        OnReceiveChatMessage(START_CHAT_MESSAGE);
        // Every player action checks this flag, so chat stays inert until three seconds after the
        // game start event.
        _isAvaliable = true;
    }

    public override void SendMessage (string message)
    {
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
        if (!IsAvaliable) { return; }

        // Hiding the player's bubble and cancelling its pending timed hide clears it before the
        // phrase window toggles. Window and background are flipped separately, so they stay in
        // step only if they start in the same state.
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
        if (!IsAvaliable) { return; }

        // An empty submission returns before the input is deselected or the submit handler
        // detached.
        if (message == string.Empty) { return; }

        UIInput txt = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
        txt.selected = false;

        UILabel txt2 = playerChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
        string mes = message;
        txt2.text = string.Empty;

        SendMessage(mes);
        // Detaching after each send means the next typed line only goes out after the Chat phrase
        // button attaches the handler again.
        _input.onSubmit -= OnClickSendChatMessage;
        _ShowPlayerMessage(mes);
    }

	private void _ShowPlayerMessage(string message){
		UILabel cameraLabel = _myChatMessageWindow.transform.FindChild("LabelChat").GetComponent<UILabel>();
		cameraLabel.text = message;
        _myChatMessageWindow.SetActive(true);
        // The tween starts from a near-zero scale to give a visible spring pop, and
        // ignoretimescale keeps it animating while the time scale is zero.
        _myChatMessageWindow.transform.localScale = Vector3.one * 0.001f;
        iTween.ScaleTo(_myChatMessageWindow, iTween.Hash("scale", _chatDialogNormalSize, "time", _scalingDuration, "easetype", iTween.EaseType.spring, "ignoretimescale", true));
        // The bubble hides itself after two seconds; OnClickAvatarPlayer cancels this when it
        // hides the bubble early.
        this.Invoke("_DisableMyMessageWindow", 2f);
	}

    //--------------------------------------------

	private void _ShowOpponentMessage(string message){
		UILabel chatLabel = opponentChat.transform.FindChild("LabelChat").GetComponent<UILabel>();
		chatLabel.text = message;
		opponentChat.SetActive(true);
        opponentChat.transform.localScale = Vector3.one * 0.001f;
        iTween.ScaleTo(opponentChat, iTween.Hash("scale", _opponentChatNormalSize, "time", _scalingDuration, "easetype", iTween.EaseType.spring, "ignoretimescale", true));
        this.Invoke("_DisableOpponentChatMessage", 4);
	}

    private void _DisableMyMessageWindow()
    {
        _myChatMessageWindow.SetActive(false);
    }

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
        if (!IsAvaliable) { return; }

		// "Chat" is the one phrase that is not sent: it attaches the submit handler, focuses the
		// input and closes the phrase window for free typing.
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
		// Each call adds another onSubmit subscription, and OnClickSendChatMessage removes one
		// after a successful send.
		_input = playerChat.transform.FindChild("LabelChat").GetComponent<UIInput>();
		_input.onSubmit += OnClickSendChatMessage;
	}

	//---------------------------------------------
}
