using Norveren.Cloud.User;
using Norveren.Event;
using Norveren.Social;
using UnityEngine;
using Assets.Libs.NorverenSDK.Social;
using Game;
using Game.UI;

/// <summary>
/// Класс для обработки соцсетей
/// </summary>
public class SharePost : EventDispatcher {
	/// <summary>
	/// Событие если пост зашарен успешно.
	/// </summary>
	public const string EVENT_ON_POST_SUCCESS = "on_post_success";
	/// <summary>
	/// Множитель награды.
	/// </summary>
	public const int REWARD_COEFICIENT = 2;
	/// <summary>
	/// Задержка для анимации score label для окна победы.
	/// </summary>
	public const float DELAY_FOR_SCORE_ANIMATION = 0f;
	/// <summary>
	/// Время анимации.
	/// </summary>
	private const float SCORE_ANIMATION_DURATION = 4;
	/// <summary>
	/// Компонент соц сетей.
	/// </summary>
	private SocialComponent _socialComponent;
	/// <summary>
	/// Компонент пользовательского хранилиза.
	/// </summary>
	private UserStorageComponent _userStorage;
	/// <summary>
	/// Бонус за успешное завершение поста.
	/// </summary>
	private int _rewardCoins;
	/// <summary>
	/// Окно победы.
	/// </summary>
	private DialogResultMatch _winDialog;
	/// <summary>
	/// Окно проигрыша.
	/// </summary>
	private DialogResultMatch _loseDialog;
	/// <summary>
	/// Колбек для кнопки шаринга.
	/// </summary>
	private EventCallback _OnClickShareButton;
	/// <summary>
	/// поста.
	/// </summary>
	private WallPost _post;
	/// <summary>
	/// Экземпляр компонента интернет сервиса.
	/// </summary>
	private InternetServiceComponent _internetService;
	/// <summary>
	/// Обьект класса диалога интернета.
	/// </summary>
	private Dialog _notInternetDialog;
	/// <summary>
	/// Флаг - если пост из главного экрана.
	/// </summary>
	private bool _isShareFromMainScene;
	/// <summary>
	/// Экземпляр GameUser
	/// </summary>
	private GameUser _gameUser;

	/// <summary>
	/// Конструктор - самостоятельно отвечающий на зашаривание поста.
	/// </summary>
	public SharePost(
		EventCallback OnClickShareButton, 
		int prizeCoins, 
		DialogResultMatch winDialog = null,
		DialogResultMatch loseDialog = null,
		bool fromMainScene = false) {

		// The connectivity check runs before any field is assigned, so the result handler must not
		// rely on the fields set below being ready unless the check reports back asynchronously.
		_CheckInternet();

		_isShareFromMainScene = fromMainScene;
		_FormPost();
		_OnClickShareButton = OnClickShareButton;
		_rewardCoins = prizeCoins;
		_winDialog = winDialog;
		_loseDialog = loseDialog;

		if (_isShareFromMainScene) {
			Debug.Log("SharePost::SharePost [Pressed Share in MainMenu]");
		}
		else {
			// Only the result-window path announces the extra-money press to the world; the
			// main-menu path only logs it.
			World.GetInstance().Dispatch("on_pressed_extra_money_world", new GameEvent());
			Debug.Log("SharePost::SharePost [Pressed EarnExtraMoney]");
		}
	}

	private void _CheckInternet() {
		_internetService = InternetServiceComponent.GetInstance();
		// The listener is removed again inside the handler, so each check answers this instance
		// only once.
		_internetService.AddListener("on_internet_state_completed", _OnCheckInternet);
		_internetService.CheckInternet();
	}

	private	void _OnCheckInternet (GameEvent evt) {
		_internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);
		// The event target is cast straight to bool, so the service must always send a boolean as
		// the target of this event.
		bool internetAvailable = (bool) evt.Target;
		Debug.Log("SharePost::_OnCheckInternet [" + internetAvailable + "]");
		if (!internetAvailable) {
			_HandlerNoInternet();
			return;
		}

		// The platform is stored and saved before login so that the social component reads it on
		// this attempt.
		PlayerPrefs.SetString("SocialPlatform", "Facebook");
		PlayerPrefs.Save();
		
		// Listeners must be registered before Login is called, or a quick login or storage-sync
		// reply would be missed.
		_RegisterListeners();
		// The post is sent from the storage-sync handler or the repeated-login handler, not here,
		// so nothing is posted unless one of those events arrives.
		_socialComponent.Login(string.Empty);
	}

	/// <summary>
	/// Регистрация слушателей.
	/// </summary>
	private void _RegisterListeners() {
		_userStorage = UserStorageComponent.GetInstance();
		_userStorage.AddListener("on_synchronize_storage", OnSynchronizeStorage);

		_gameUser = GameUser.GetInstanse();
		_gameUser.AddListener("on_repeated_login", _OnRepeatedLogin);
		
		_socialComponent = World.GetSocialComponentInstance();
		Debug.Log("SharePost::_RegisterListeners [" + _socialComponent.GetType() + "]");
		_socialComponent.AddListener("api_login_success", _OnSocialApiLoginSuccess);
		_socialComponent.AddListener("api_post_to_wall_success", _OnPostSuccess);
		_socialComponent.AddListener("api_post_to_wall_error", _OnPostError);
		_socialComponent.AddListener("api_post_to_wall_close", _OnPostClose);
		// A failed or cancelled login ends the share as a closed post does.
		_socialComponent.AddListener("api_login_error", _OnPostClose);
		_socialComponent.AddListener("on_cancel_login", _OnPostClose);
	}

	/// <summary>
	/// Снятие слушателей.
	/// </summary>
	private void _UnregisterListeners() {
		Debug.Log("SharePost::_UnregisterListeners");

		// Each singleton is fetched again rather than taken from the fields, because on the
		// no-internet path the storage, user and social fields were never assigned.
		_internetService = InternetServiceComponent.GetInstance();
		_internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);

		_userStorage = UserStorageComponent.GetInstance();
		_userStorage.RemoveListener("on_synchronize_storage", OnSynchronizeStorage);

		_gameUser = GameUser.GetInstanse();
		_gameUser.RemoveListener("on_repeated_login", _OnRepeatedLogin);

		_socialComponent = World.GetSocialComponentInstance();
		_socialComponent.RemoveListener("api_login_success", _OnSocialApiLoginSuccess);
		_socialComponent.RemoveListener("api_post_to_wall_success", _OnPostSuccess);
		_socialComponent.RemoveListener("api_post_to_wall_error", _OnPostError);
		_socialComponent.RemoveListener("api_post_to_wall_close", _OnPostClose);
		_socialComponent.RemoveListener("api_login_error", _OnPostClose);
		_socialComponent.RemoveListener("on_cancel_login", _OnPostClose);
	}

	private void _HandlerNoInternet () {
		// The offline dialog is built once per SharePost and reused on later failed checks; only
		// the first creation adds its listeners, so they are never doubled.
		if (_notInternetDialog != null) {
			_notInternetDialog.ShowDialogWithScaling();
			return;
		}

		// Create Dialog
		_CreateDialogNoInternet();

		// Add Listeners
		_AddListenerToDialogNoInternet();
	}

	private void _AddListenerToDialogNoInternet () {
		SceneController sceneController = (SceneController)(SceneController.GetInstance());
		_notInternetDialog.AddListener(Dialog.EVENT_ON_CLICK_EXIT_BUTTON_INTERNET_DIALOG, _OnClickCloseButtonDialogNoInternet);
		// The settings button is handed to the scene controller, so the same handler serves every
		// offline dialog.
		_notInternetDialog.AddListener(Dialog.EVENT_ON_CLICK_SETTINGS_BUTTON_INTERNET_DIALOG, sceneController.OnClickSettingsButton);
	}

	/// <summary>
	/// Create dialog instance
	/// </summary>
	private void _CreateDialogNoInternet () {
		_notInternetDialog = Dialog.CreateInstance("NotInternet");
		string message = World.GetLang("No internet connection.\nPlease check your\ninternet connection\nand try again.");
		_notInternetDialog.SetText(message);
	}

	private void _OnClickCloseButtonDialogNoInternet (GameEvent evt) {
		if (_notInternetDialog != null) {
			// Closing only deactivates the dialog and keeps the instance, so it can be shown again
			// by the reuse path above.
			_notInternetDialog.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Сформировать пост.
	/// </summary>
	private void _FormPost() {
		_post = new WallPost();
		_post.Link = World.GetAppLink();
		_post.LinkName = World.GetLang("Battle Board");
		_post.LinkCaption = World.GetLang("GET IT ON GOOGLE PLAY");
		_post.LinkDescription = World.GetLang("Battle Board takes a good old classic \"Rock Paper Scissors\" game to the totally new level! Destroy enemy forces and hunt their Army General.Easy to learn rules and magic will make you victorious.");
		_post.Picture = World.GetAppPicture();
	}

	/// <summary>
	/// Обработчик повторной авторизации.
	/// </summary>
	/// <param name="evt">Evt.</param>
	private void _OnRepeatedLogin(GameEvent evt) {
		// Whichever event arrives first removes only its own listener, so a storage sync that
		// comes later can still trigger a second post.
		_gameUser.RemoveListener("on_repeated_login", _OnRepeatedLogin);
		OnSynchronizeStorage(new GameEvent());
	}

//----------------PROFILE----------------
	/// <summary>
	/// Обработчик события сохранения в облако.
	/// </summary>
	/// <param name="evt">Conteinet event object.</param>
	private void OnSynchronizeStorage(GameEvent evt) {
		_userStorage.RemoveListener("on_synchronize_storage", OnSynchronizeStorage);

		SceneController sceneController = (SceneController)(SceneController.GetInstance());
		// The preloader is hidden one second after sync, whichever handler led here.
		sceneController.HidePreloaderWithDelay(1f);

		// The post is built again just before sending, so its localised texts and links are read
		// at posting time.
		_FormPost();
		_gameUser.PostToSocialWall(_post);
	}	
	
	/// <summary>
	/// Обработчик отмены поста.
	/// </summary>
	/// <param name="evt">Evt.</param>
	private void _OnPostClose(GameEvent evt) {
		_UnregisterListeners();
		// This listener was already removed by the call above, so this second removal changes
		// nothing.
		_socialComponent.RemoveListener("api_post_to_wall_close", _OnPostClose);
		if (_isShareFromMainScene) {
			Debug.Log("SharePost::_OnPostClose [From Main]");
		}
		else {
			World.GetInstance().Dispatch("on_post_cancelled_world", new GameEvent());
			Debug.Log("SharePost::_OnPostClose [EarnExtraMoney]");
		}


	}
	
	/// <summary>
	/// Обработчик ошибки при постенге.
	/// </summary>
	/// <param name="evt">Container event object.</param>
	private void _OnPostError(GameEvent evt) {
		_UnregisterListeners();
		// On error the bonus button is shown again with the same share callback, so the player can
		// retry from the same window.
		string bonusLabelText = World.GetLang("Earn 2x BONUS");
		string thanksText = World.GetLang("Please try again");
		if (_IsObjectExist(_winDialog)) {
			_winDialog.SetButtonBonus(true, bonusLabelText, _OnClickShareButton);
			_winDialog.SetTextThanksLabel(true, thanksText);
		}
		if (_IsObjectExist(_loseDialog)) {
			_loseDialog.SetButtonBonus(true, bonusLabelText, _OnClickShareButton);
			_loseDialog.SetTextThanksLabel(true, thanksText);
		}
	}
	
	/// <summary>
	/// Обработчик удачного постенга.
	/// </summary>
	/// <param name="evt">Container event object.</param>
	private void _OnPostSuccess(GameEvent evt) {
		_UnregisterListeners();

		UserStorageComponent userStorageComponent = UserStorageComponent.GetInstance();
		// Coins are added before any window is updated, so the reward is granted even when no
		// window is present.
		userStorageComponent.AddMoney(_rewardCoins);

		if (_IsObjectExist(_winDialog)) {
			_OnPostSuccessDialogsMessages(_winDialog);
			// When a win window exists the method returns here, so neither EVENT_ON_POST_SUCCESS
			// nor the world success event is sent on that path.
			return;
		}
		// The lose window is updated only when there is no win window, and unlike the win path
		// this does not stop the success events below.
		if (_IsObjectExist(_loseDialog)) _OnPostSuccessDialogsMessages(_loseDialog);

		if (_isShareFromMainScene) {
			Dispatch(EVENT_ON_POST_SUCCESS, new GameEvent(this));
			World.GetInstance().Dispatch("on_post_success_from_main_world", new GameEvent());
		}
		else {
			Dispatch(EVENT_ON_POST_SUCCESS, new GameEvent(this));
			World.GetInstance().Dispatch("on_post_success_world", new GameEvent());
		}
	}

	private void _OnSocialApiLoginSuccess(GameEvent evt) {
		//Кэширование платформы для создания локального аккаунта
		PlayerPrefs.SetString("NOT FIRST PLATFORM CHOOSE", string.Empty);
	}

	/// <summary>
	/// Обработчик успешного репоста. Показ сообщения игроку.
	/// </summary>
	/// <param name="window">Окошко результата матча.</param>
	private void _OnPostSuccessDialogsMessages(DialogResultMatch window) {
		Debug.Log("SharePost::_OnPostSuccessDialogsMessages");
		window.SetButtonBonus(false);
		string thanksText = World.GetLang("Thank You for Sharing!");
		window.SetTextThanksLabel(true, thanksText);
		int shownCoins = _rewardCoins;
		// The window is given the base reward and the same reward times REWARD_COEFICIENT, for
		// example 50 and 100 coins when the factor is 2.
		int potencialCoins = _rewardCoins * REWARD_COEFICIENT;
		// With a delay of 0 the animation starts at once and runs for SCORE_ANIMATION_DURATION
		// seconds.
		window.ShowAnimatedScores(shownCoins, potencialCoins, DELAY_FOR_SCORE_ANIMATION, SCORE_ANIMATION_DURATION);
	}

	private bool _IsObjectExist(object obj) {
		// This is a plain reference test against null; it does not use Unity's overloaded equality
		// for destroyed objects.
		return !(obj == null);
	}

}
