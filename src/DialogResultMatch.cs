using Norveren.Event;
using Game;
using UnityEngine;

/// <summary>
/// Класс окна результата матча.
/// </summary>
public class DialogResultMatch : DialogWindow {
	///<summary>
	///Индекс Title label.
	///</summary>
	public const int TITLE_LABEL = 7;
	///<summary>
	///Индекс Sub title labebl.
	///</summary>
	public const int SUB_TITLE_LABEL = 3;
	///<summary>
	///Индекс Thanks labebl.
	///</summary>
	public const int THANKS_LABEL = 13;
	///<summary>
	///Индекс Coins labebl.
	///</summary>
	public const int COINS_LABEL = 6;
	///<summary>
	///Индекс Score indicator labebl.
	///</summary>
	public const int SCORE_INDICATOR = 4;
	///<summary>
	///Индекс Bonus button.
	///</summary>
	public const int BONUS_BUTTON = 10;
	///<summary>
	///Индекс Menu button.
	///</summary>
	public const int MENU_BUTTON = 1;
	///<summary>
	///Индекс Replay button.
	///</summary>
	public const int REPLAY_BUTTON = 9;
	///<summary>
	///Индекс Next button.
	///</summary>
	public const int NEXT_BUTTON = 8;
	///<summary>
	///Индекс Stars wraper button.
	///</summary>
	public const int STARS_WRAPER = 2;
	///<summary>
	///Заголовок (win/lose) label.
	///</summary>
	[SerializeField]
	private UILabel titleLabel;
	///<summary>
	///Подзаголовок label.
	///</summary>
	[SerializeField]
	private UILabel subTitleLabel;
	///<summary>
	///Thanks label.
	///</summary>
	[SerializeField]
	private UILabel thanksLabel;
	///<summary>
	///Coins label.
	///</summary>
	[SerializeField]
	private UILabel coinsLabel;
	///<summary>
	///Кнопка бонуса.
	///</summary>
	[SerializeField]
	private UIButtonSound bonusButton;
	///<summary>
	///Кнопка меню.
	///</summary>
	[SerializeField]
	private UIButtonSound menuButton;
	///<summary>
	///Кнопка повтора.
	///</summary>
	[SerializeField]
	private UIButtonSound replayButton;
	///<summary>
	///Кнопка далее.
	///</summary>
	[SerializeField]
	private UIButtonSound nextButton;
	///<summary>
	///Обертка звезд.
	///</summary>
	[SerializeField]
	private WinGameStarIndicator starWraper;
	///<summary>
	///Обертка аватаров рас.
	///</summary>
	[SerializeField]
	private GameRaceIndicator raceAvatarWraper;
	///<summary>
	///Звуки победы и проигрыша.
	///</summary>
	[SerializeField]
	private AudioClip[] _winLoseClip;
	///<summary>
	///Колбек кнопки бонуса.
	///</summary>
	private EventCallback _callBackBonusButton;
	///<summary>
	///Колбек кнопки меню.
	///</summary>
	private EventCallback _callBackMenuButton;
	///<summary>
	///Колбек кнопки повтора.
	///</summary>
	private EventCallback _callBackReplayButton;
	///<summary>
	///Колбек кнопки далее.
	///</summary>
	private EventCallback _callBackNextButton;

	/// <summary>
	/// Выбрать звук победы или проигрыша.
	/// </summary>
	public void SetWinLoseAudioClip (bool isPlayerWin) {
		AudioSource audioSource = GetComponent<AudioSource>();
		if (isPlayerWin) {
			// Clips are expected in the order: win for PAPIRUS, win for others, lose for PAPIRUS,
			// lose for others, so the array needs at least four entries.
			_AudioClipDueToRace(0, 1, audioSource);
		}
		else {
			_AudioClipDueToRace(2, 3, audioSource);
		}
	}

	/// <summary>
	/// Выбрать звук в зависимости от расы игрока.
	/// </summary>
	private void _AudioClipDueToRace (int indexOne, int indexTwo, AudioSource audio) {
		World.Race playerRace = World.GetPlayerRace();
		if (playerRace == World.Race.PAPIRUS) {
			audio.clip = _winLoseClip[indexOne];
		}
		else {
			audio.clip = _winLoseClip[indexTwo];
		}
	}

	/// <summary>
	/// Выбрать звук, если соперник покинул игру.
	/// </summary>
	public void SetOpponentLivedAudioClip () {
		AudioSource audioSource = GetComponent<AudioSource>();
		// The opponent-left window reuses the win clips.
		_AudioClipDueToRace(0, 1, audioSource);
	}

	///<inheritdoc/>
	public override void ShowDialogWindow () {
		// The clip must be chosen beforehand with one of the setters, or the clip that is
		// currently assigned is played.
		SoundManager.GetInstanse().PlayOneShotAudio(GetComponent<AudioSource>().clip, 0f);
		base.ShowDialogWindow();
	}

	///<inheritdoc/>
	public override void ShowDialogWithScaling () {
		SoundManager.GetInstanse().PlayOneShotAudio(GetComponent<AudioSource>().clip, 0f);
		base.ShowDialogWithScaling();
	}

	/// <summary>
	/// Установить заголовок.
	/// </summary>
	public void SetTextTitle (bool isVisible, string text = "", float scale = 0) {
		_CommonSetTextLabel(titleLabel, isVisible, text, scale);
	}

	/// <summary>
	/// Установить подзаголовок.
	/// </summary>
	public void SetTextSubTitile (bool isVisible, string text = "", float scale = 0) {
		_CommonSetTextLabel(subTitleLabel, isVisible, text, scale);
	}

	/// <summary>
	/// Установить текст благодарности.
	/// </summary>
	public void SetTextThanksLabel (bool isVisible, string text = "", float scale = 0) {
		_CommonSetTextLabel(thanksLabel, isVisible, text, scale);
	}

	/// <summary>
	/// Общая настройка label.
	/// </summary>
	private void _CommonSetTextLabel (UILabel label, bool isVisible, string text, float scale = 0) {
		if (!isVisible) {
			label.gameObject.SetActive(false);
			return;
		}
		label.text = text;
		label.gameObject.SetActive(true);
		// A scale of zero means the current scale is kept, so a label cannot be scaled to zero
		// through this method.
		if (scale == 0f) {
			return;
		}
		Debug.Log("scale: =" + scale);
		// z is kept at 1, so only the width and height of the label change.
		label.gameObject.transform.localScale = new Vector3(scale, scale, 1f);
	}

	/// <summary>
	/// Настроить кнопку бонуса.
	/// </summary>
	public void SetButtonBonus (bool isVisible, string text = "", EventCallback callBack = null) {
		_CommonSettingButton(bonusButton, isVisible, text);
		_callBackBonusButton = null;
		// Passing no callback leaves the field null, and a later click on the button then fails in
		// OnClickBonusButton.
		_callBackBonusButton = callBack;
	}

	/// <summary>
	/// Настроить кнопку меню.
	/// </summary>
	public void SetButtonMenu (bool isVisible, string text = "", EventCallback callBack = null) {
		_CommonSettingButton(menuButton, isVisible, text);
		_callBackMenuButton = null;
		_callBackMenuButton = callBack;
	}

	/// <summary>
	/// Настроить кнопку повтора.
	/// </summary>
	public void SetButtonReplay (bool isVisible, string text = "", EventCallback callBack = null) {
		_CommonSettingButton(replayButton, isVisible, text);
		_callBackReplayButton = null;
		_callBackReplayButton = callBack;
	}

	/// <summary>
	/// Настроить кнопку далее.
	/// </summary>
	public void SetButtonNext (bool isVisible, string text = "", EventCallback callBack = null) {
		_CommonSettingButton(nextButton, isVisible, text);
		_callBackNextButton = null;
		_callBackNextButton = callBack;
	}

	/// <summary>
	/// Скрыть кнопку.
	/// </summary>
	private void _DeactiveButton (UIButtonSound button) {
		button.gameObject.SetActive(false);
	}

	/// <summary>
	/// Показать кнопку.
	/// </summary>
	private void _ActivateButton (UIButtonSound button) {
		button.gameObject.SetActive(true);
	}

	/// <summary>
	/// Общая настройка кнопки.
	/// </summary>
	private void _CommonSettingButton (UIButtonSound button, bool isVisible, string text) {
		if (isVisible) {
			_ActivateButton(button);
		}
		else {
			_DeactiveButton(button);
		}
		// The button text is expected on its second child; the text is written even when the
		// button is hidden.
		button.transform.GetChild(1).GetComponent<UILabel>().text = text;
	}

	/// <summary>
	/// Нажатие на кнопку меню.
	/// </summary>
	public void OnClickMenuButton () {
		_callBackMenuButton(new GameEvent(this));
	}

	/// <summary>
	/// Нажатие на кнопку бонуса.
	/// </summary>
	public void OnClickBonusButton () {
		_callBackBonusButton(new GameEvent(this));
	}

	/// <summary>
	/// Нажатие на кнопку повтора.
	/// </summary>
	public void OnClickReplayButton () {
		_callBackReplayButton(new GameEvent(this));
	}

	/// <summary>
	/// Нажатие на кнопку далее.
	/// </summary>
	public void OnClickNextButton () {
		_callBackNextButton(new GameEvent(this));
	}

	/// <summary>
	/// Переключить видимость звезд.
	/// </summary>
	public void SwitchStarsWraper (bool state) {
		starWraper.gameObject.SetActive(state);
	}

	/// <summary>
	/// Показать или скрыть элемент окна и сместить его.
	/// </summary>
	public void ControlElement (int element, bool isVisible, Vector3 offset) {
		// The element index counts the window's direct children, as the constants at the top list
		// them, so reordering children in the prefab changes what each constant points to.
		GameObject elementObject = transform.GetChild(element).gameObject;
		elementObject.SetActive(isVisible);
		// The offset is added to the current position each time, so calling this again for the
		// same element moves it further.
		elementObject.transform.localPosition += offset;
	}

	/// <summary>
	/// Установить аватары рас.
	/// </summary>
	public void SetRaceAvatar (bool isPlayerWin) {
		if (isPlayerWin) {
			// Child 0 is expected to show the iron avatar and child 1 the papirus avatar.
			raceAvatarWraper.transform.GetChild(0).GetComponent<UISprite>().spriteName = "iron_win";
			raceAvatarWraper.transform.GetChild(1).GetComponent<UISprite>().spriteName = "papirus_win";
		}
		else {
			raceAvatarWraper.transform.GetChild(0).GetComponent<UISprite>().spriteName = "iron_fail";
			raceAvatarWraper.transform.GetChild(1).GetComponent<UISprite>().spriteName = "papirus_fail";
		}
	}
}
