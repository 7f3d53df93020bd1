using Norveren;
using Norveren.Event;
using System;
using UnityEngine;

/// <summary>
/// Диалог.
/// </summary>
namespace Game.UI {

///<inheritdoc/>
public class Dialog : SceneComponent, IDialog {

	#region Events

	/// <summary>
	/// Нажатая кнопка выхода из диалога интернета.
	/// </summary>
	public const string EVENT_ON_CLICK_EXIT_BUTTON_INTERNET_DIALOG = "on_click_exit_imternet_dialog";

	/// <summary>
	/// Нажатая кнопка настроек диалога интернета.
	/// </summary>
	public const string EVENT_ON_CLICK_SETTINGS_BUTTON_INTERNET_DIALOG = "on_click_settings";

	/// <summary>
	/// Нажатая кнопка На ДА при нажатии кнопки ВЫХОД.
	/// </summary>
	public const string EVENT_ON_CLICK_BUTTON_YES_DIALOG_EXIT = "on_click_yes";

	/// <summary>
	/// Нажатая кнопка Р НЕТ при нажатии кнопки ВЫХОД.
	/// </summary>
	public const string EVENT_ON_CLICK_BUTTON_NO_DIALOG_EXIT = "on_click_no";

	/// <summary>
	/// Событие, что нажалось закрытие окна.
	/// </summary>
	public const string EVENT_ON_CLICK_CLOSE_DIALOG = "on_click_close_dialog";

	/// <summary>
	/// Событие, что нажалось приглашение друга.
	/// </summary>
	public const string EVENT_ON_CLICK_INVITE_BUTTON = "on_click_invite_button";

	/// <summary>
	/// Событие, что нажалось переключение платформы.
	/// </summary>
	public const string EVENT_ON_CLICK_SWITCH_PLATFORM = "on_click_switch_platform";
	/// <summary>
	/// Событие, что нажалось ОК в окне.
	/// </summary>
	public const string EVENT_ON_CLICK_OK = "on_click_ok_button";

	#endregion

	#region Constants
	
	//! Смещение диалога при стартовом создании..
	public const float START_OFFSET_DIALOG = -10f;
	
	//! Насколько смещается каждый последующий диалог.
	public const float COEF_OFFSET_DIALOG = -0.1f;

	#endregion

	#region SeializeFields

	/// <summary>
	///Label сообщения диалога.
	/// </summary>
	[SerializeField] protected	UILabel 	messageLabel 				= null;

	#endregion


	/// <summary>
	/// Делегат на создание.
	/// </summary>
	public static event Action <Dialog> OnCreate;

	/// <summary>
	/// Заменительный спрайт для повышения производительности.
	/// </summary>
	[SerializeField]
	private UISprite _fullscreenBackground;

	/// <summary>
	/// Нормальный размер диалога.
	/// </summary>
	private Vector3 _dialogNormalSize;

	///Время плавного увеличения и уменьшения диалога.
	[SerializeField]
	private float _scalingDuration = 2f;

	/// <summary>
	/// Флаг, виден ли диалог.
	/// </summary>
	private bool _isVisible;

	/// <summary>
	/// Awake объектом Dialog инициализирует нормальный размер.
	/// </summary>
	private void Awake () {
		_dialogNormalSize = transform.localScale;
	}

	private static int numDialogInvite = 0;
	public static Dialog CreateInstance(string type) {
		Debug.Log("Dialog::CreateInstance [TYPE]= " + type);
		// The counter only grows, so each new dialog is placed 0.1 further along z than the one
		// before, and this holds even after earlier dialogs are destroyed.
		numDialogInvite++;
		string path = "Prefabs/" + type + "Dialog";

		Dialog dialog = (Dialog) Instantiate(Resources.Load(path, typeof(Dialog)));

		//Размещаем это диалог по середину диалогов.
		Vector3 vectorOffset = new Vector3(Vector2.zero.x, Vector2.zero.x, START_OFFSET_DIALOG + COEF_OFFSET_DIALOG * numDialogInvite);
		Vector3 currentPos = dialog.transform.position;
		dialog.transform.position = new Vector3(
			currentPos.x,
			currentPos.y,
			0);
		dialog.transform.position += vectorOffset;
		if (OnCreate != null) {
			// Subscribers get the dialog after it has been placed and before the caller sets its
			// text.
			OnCreate(dialog);		
		}
		return dialog;
	}

	/// <summary>
	/// Show dialog.
	/// </summary>
	public void ShowDialogWindow () {
		gameObject.SetActive(true);
		transform.localScale = _dialogNormalSize;
		// Unlike the scaling variant, this assumes the background is assigned and fails when it is
		// not.
		_fullscreenBackground.gameObject.SetActive(true);
	}

	/// <summary>
	/// Hide dialog.
	/// </summary>
	public void HideDialogWindow () {
		gameObject.SetActive(false);
	}

	public void SetText (string text) {
		messageLabel.text = text;
	}

	/// <summary>
	/// Увеличивает предварительно уменьшенный размер.
	/// </summary>
	public void ShowDialogWithScaling () {
		if (_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive(true);
		}
		gameObject.SetActive(true);
		// The scale starts near zero rather than at zero, and the spring easing then grows it to
		// the size saved in Awake.
		transform.localScale = Vector3.one*0.001f;
		// The time scale is ignored so that the dialog still animates while the game is paused.
		iTween.ScaleTo(gameObject, iTween.Hash("scale", _dialogNormalSize, "time", _scalingDuration, "easetype", iTween.EaseType.spring, "ignoretimescale", true));
		_isVisible = true;	    
	}

	/// <summary>
	/// Уменьшает размер, предварительно увеличенный.
	/// </summary>
	public void HideDialogWithScaling () {
		// Hiding does not deactivate the object; it only shrinks it, and it stays active for
		// ToogleWithScaling.
		_fullscreenBackground.gameObject.SetActive(false);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one*0.001f, "time", _scalingDuration, "easetype", iTween.EaseType.easeOutExpo, "ignoretimescale", true));
		_isVisible = false;
	}

	/// <summary>
	/// Уменьшает размер, предварительно увеличенный.
	/// </summary>
	public void HideDialogWithScaling(float delay) {
        _fullscreenBackground.gameObject.SetActive(false);
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one*0.001f, "time", _scalingDuration, "easetype", iTween.EaseType.easeOutExpo, "ignoretimescale", true, "delay", delay));
		_isVisible = false;
	}

	/// <summary>
	/// Переключить размер диалога.
	/// </summary>
	public void ToogleWithScaling () {
		if (_isVisible) {
			HideDialogWithScaling();
		}
		else {
			ShowDialogWithScaling();
		}
	}

	/// <summary>
	/// Открыт ли диалог?
	/// </summary>
	public bool IsOpened () {
		return _isVisible;
	}

	/// <summary>
	/// Методы, вызываемые клавишами.
	/// </summary>
	#region UIMethods

	/// <summary>
	/// Нажатие на Home Button.
	/// </summary>
	public void OnClickHome () {
		HideDialogWindow();
		// The object is destroyed one second after hiding, and the close event is sent while it
		// still exists.
		Destroy(gameObject, 1f);
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_CLOSE_DIALOG, ev);
	}

	/// <summary>
	/// На кнопку ОК.
	/// </summary>
	public void OnClickOk () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_OK, ev);
	}

	/// <summary>
	/// Нажатие на кнопку закрыть.
	/// </summary>
	public void OnClickExitButtonInternetDialog () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_EXIT_BUTTON_INTERNET_DIALOG, ev);
	}

	/// <summary>
	/// Нажатие на кнопку пригласить.
	/// </summary>
	public void OnClickInviteButton () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_INVITE_BUTTON, ev);
	}

	/// <summary>
	/// Нажатие на кнопку переключить профиль.
	/// </summary>
	public void OnClickSwitchPlatworm () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_SWITCH_PLATFORM, ev);
	}

	/// <summary>
	/// Нажатие на кнопку перехода в настройки из диалога о интернете.
	/// </summary>		
	public void OnClickSettingsButtonInternetDialog () {
		Debug.Log("SETTINGS");
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_SETTINGS_BUTTON_INTERNET_DIALOG, ev);
	}	
	
	/// <summary>
	/// Нажатие на кнопку Нет.
	/// </summary>		
	public void OnClickButtonNoDialogExit () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_BUTTON_NO_DIALOG_EXIT, ev);
		// The No event is sent before destruction, so listeners run while the dialog is still
		// alive.
		Destroy(gameObject);
	}

	/// <summary>
	/// Нажатие на кнопку Да.
	/// </summary>		
	public void OnClickButtonYesDialogExit () {
		GameEvent ev = new GameEvent();
		Dispatch(EVENT_ON_CLICK_BUTTON_YES_DIALOG_EXIT, ev);
	}

	public void OnClickCloseDialog () {
	}

	#endregion

}

}
