/*
 * Extends the framework scene controller with a shared loading preloader, a no-response watchdog,
 * error dialogs and asynchronous scene loading. World and internet-service events drive the
 * account-update preloader (first internet check, start and end of a storage update), while other
 * code calls ShowPreloader and HidePreloader for ordinary loading. Two flags track these separate
 * requests, and the normal hide paths take the preloader down only once neither request is open;
 * HidePreloaderImidiate hides it regardless. Each show arms one delayed _HandlerGameNotResponse
 * call and each hide cancels it, so a preloader left up for TIME_GAME_NOT_RESPONSE seconds turns
 * into a restart error.
 */
using System;
using System.Collections;
using Norveren.Event;
using UnityEngine;

namespace Game
{
	public class SceneController:Norveren.SceneController
	{
        /// <summary>
        /// Seconds the watchdog waits after a preloader is shown before _HandlerGameNotResponse
        /// reports a restart error; any hide call cancels that wait.
        /// </summary>
        public const float TIME_GAME_NOT_RESPONSE = 120f;
        public const string EVENT_ON_PURCHASE_SUCCESS = "on_purchase_success_controller";
        public const string EVENT_ON_REAL_PURCHASE_SUCCESS = "on_real_purchase_success_controller";
        public const string EVENT_ON_FINISH_TUTORIAL = "on_finish_tutorial_controller";
		/// <summary>
		/// Dispatched by LoadScene with the requested scene name as the event target, before any
		/// loading frame runs.
		/// </summary>
		public const string EVENT_ON_START_LOAD_LEVEL = "on_load_level_controller";
		public const float DELAY_SHOW_PRELOADER = 1f;
		public const float DELAY_HIDE_PRELOADER = 1f;
        public const float DELAY_HIDE_PRELOADER_FOR_UPDATE_ACCOUNT = 1f;
		public const int SIZE_TEXT_NOTIFY_UPDATE_ACCOUNT = 35;
        public const string EVENT_ON_START_GAME = "on_start_game";
        public const string EVENT_START_APP = "on_first_start_app";
        public const string EVENT_ON_ENTER_SHOP = "on_enter_shop";
		public const string EVENT_ON_ENTER_SHOP_FROM_INVENTORY = "on_enter_shop_from_inventory";
        public const string EVENT_ON_OPEN_BUY_DIALOG = "on_open_buy_dialog";
        public const string EVENT_ON_CANCEL_BUY_DIALOG = "on_cancel_buy_dialog";
        public const string EVENT_ON_SENT_INVITE = "on_sent_invite";
        public const string EVENT_ON_INSTALL_APP = "on_install_app";
        public const string EVENT_ON_PLAY_CAMPAIGN_LEVEL = "on_play_campaign";
        public const string EVENT_ON_OPEN_CAMPAIGN = "on_open_campaign";
        public const string EVENT_ON_CHANGE_RACE = "on_change_race";
        public const string EVENT_ON_START_PVP = "on_start_pvp";
        public const string EVENT_ON_START_ARENA = "on_start_arena";
        public const string EVENT_ON_COMPLETE_ARENA_FIGHT = "on_complete_arena";
        public const string EVENT_ON_COMPLETE_PVP_FIGHT = "on_complete_pvp";
		public const string EVENT_ON_SERVER_ERROR = "on_server_error";


		/// <summary>
		/// Unity reports async-load progress only up to 0.9 while scene activation is held back, so
		/// _LoadSceneCoroutine waits for this value rather than 1.
		/// </summary>
		private const float MAXIMUM_LOAD_LEVEL_PROGRESS = 0.9f;
		private Preloader _preloader;
		private World _world;
		private InternetServiceComponent _internetService;

		protected MoneyIndicator moneyIndicator;
		protected ScoresIndicator scoresIndicator;
        /// <summary>
        /// Set by ShowPreloader for ordinary loading; it is kept separate from the account-update
        /// flag so each kind of request can be released on its own.
        /// </summary>
        private bool _isShowingPreloader;
        /// <summary>
        /// Set while the account-update preloader is up; while it is true, HidePreloader only
        /// clears the ordinary flag and leaves the preloader visible.
        /// </summary>
        private bool _isShowingPreloaderForUpdateAccount;

        public SceneController ()
		{
		}

		/// <summary>
		/// Any exception from the base start sequence is caught here, shown to the player as a
		/// localized error dialog and logged, so a failed scene start is not silent.
		/// </summary>
		public override void Start ()
		{
			try {
				base.Start ();
			} catch (Exception e) {
				string errorMessage = Game.World.GetLang ("Oops, something bad happened. Our team is notified and we'll fix it shortly");
				ShowError (errorMessage);

				Debug.LogException (e);
				Debug.Log ("Error in Scene Start");
			}
		}

		/// <summary>
		/// Every listener added here is removed in OnDestroy, which skips the removal when _world
		/// was never set.
		/// </summary>
		protected override void OnInit ()
		{
			gameObject.AddComponent <SystemButtonBack>();
			_internetService = InternetServiceComponent.GetInstance();
			World.OnInit ();
			_world = World.GetInstance ();
			_world.AddListener ("on_first_check_internet", OnFirstCheckInternet);
			_internetService.AddListener ("on_internet_enabled", OnChangeInternetState);
			_world.AddListener ("on_start_updating_storage", OnStartUpdateStorage);
			_world.AddListener ("on_finish_updating_storage", OnFinishUpdateStorage);
			gameObject.AddComponent <AnaliticManager> ().Initialize (false);
		}

        /// <summary>
        /// Reached through Invoke after TIME_GAME_NOT_RESPONSE seconds if no hide call cancelled
        /// it; it replaces the stuck preloader with a restart message.
        /// </summary>
        private void _HandlerGameNotResponse()
        {
            ShowError(World.GetLang("Something bad happend. Please restart game"));
            HidePreloaderImidiate();
        }

        protected override void OnStart ()
		{
			moneyIndicator = FindObjectOfType <MoneyIndicator> ();
			scoresIndicator = FindObjectOfType<ScoresIndicator>();
		}

		protected virtual void OnFirstCheckInternet (GameEvent evt)
		{
			// The event target carries whether internet is available; false becomes offline mode,
			// which shows a short-lived Offline Mode message.
			bool offlineMode = !((bool)evt.Target);
			_ShowPreloaderUpdateAccount (offlineMode);
		}

		protected virtual void OnStartUpdateStorage (GameEvent evt)
		{
			_ShowPreloaderUpdateAccount ();
		}

		public void OnPreSocialLoginHandler ()
		{
			_ShowPreloaderUpdateAccount ();
		}

		public void OnRepeatedLogin ()
		{
			_HidePreloaderUpdateAccount ();
		}

		public void OnCheckInternetInTutorial (bool isOfflineMode)
		{
			_ShowPreloaderUpdateAccount (isOfflineMode);
		}

		public void OnFirstStartMainMenuScene ()
		{
			_ShowPreloaderUpdateAccount ();
		}

		/// <summary>
		/// Marks the account-update request and shows the preloader with a Loading text. In offline
		/// mode the text becomes Offline Mode and a hide is scheduled after
		/// DELAY_HIDE_PRELOADER_FOR_UPDATE_ACCOUNT seconds; the text is still set, because the
		/// scheduled hide runs no earlier than a later frame.
		/// </summary>
		private void _ShowPreloaderUpdateAccount (bool isOfflineMode = false)
		{
            _ListenGameNoResponse();
            Debug.Log ("Game.SceneController::_ShowPreloaderUpdateAccount");
			_isShowingPreloaderForUpdateAccount = true;
			_ActivatePreloader ();
			string text = World.GetLang ("Loading");
			if (isOfflineMode) {
				text = World.GetLang ("Offline Mode");
				_HidePreloaderUpdateAccountWithDelay ();
			}
			_preloader.SetText (text, SIZE_TEXT_NOTIFY_UPDATE_ACCOUNT, false);
		}

        /// <summary>
        /// Arms the watchdog only when none is pending, so repeated show calls do not stack timers
        /// and the 120-second window counts from the first show.
        /// </summary>
        private void _ListenGameNoResponse()
        {
            if (!IsInvoking("_HandlerGameNotResponse"))
            {
                Invoke("_HandlerGameNotResponse", TIME_GAME_NOT_RESPONSE);
            }
        }

        /// <summary>
        /// Used for both offline mode and finished storage updates, giving the preloader a
        /// one-second tail before the account-update flag is cleared.
        /// </summary>
        private void _HidePreloaderUpdateAccountWithDelay ()
		{
			Invoke ("_HidePreloaderUpdateAccount", DELAY_HIDE_PRELOADER_FOR_UPDATE_ACCOUNT);
		}

		protected virtual void OnFinishUpdateStorage (GameEvent evt)
		{
			Debug.Log ("Game.SceneController::OnFinishUpdateStorage");
			_HidePreloaderUpdateAccountWithDelay ();
		}

		public virtual void OnChangeInternetState (GameEvent evt)
		{
		}

		/// <summary>
		/// The parameter shadows the moneyIndicator field, so the passed instance, not the one
		/// found in OnStart, is set from storage and subscribed to on_update_money; a null argument
		/// does nothing.
		/// </summary>
		public void InitializeMoneyIndicator (MoneyIndicator moneyIndicator)
		{
			UserStorageComponent userStorage = UserStorageComponent.GetInstance ();
			if (moneyIndicator != null) {
				moneyIndicator.SetCount (userStorage.GetMoneyCount ());
				userStorage.AddListener ("on_update_money", moneyIndicator.OnUpdateMoney);
			}
		}

		/// <summary>
		/// Returns the dialog so callers can add listeners to it or close it themselves.
		/// </summary>
		public Game.UI.Dialog ShowError (string message)
		{
			Game.UI.Dialog errorDialog = Game.UI.Dialog.CreateInstance ("Error");
			errorDialog.SetText (message);
			errorDialog.ShowDialogWithScaling ();
			return errorDialog;
		}

        /// <summary>
        /// Uses the Android Java bridge to get the current Unity activity, asks its package manager
        /// for the launch intent of the system settings package and starts that activity, so it
        /// needs an Android player.
        /// </summary>
        public void Settings()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"); AndroidJavaObject joActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"); AndroidJavaObject packageManagerObject = joActivity.Call<AndroidJavaObject>("getPackageManager"); AndroidJavaObject intentObject = packageManagerObject.Call<AndroidJavaObject>("getLaunchIntentForPackage", "com.android.settings"); joActivity.Call("startActivity", intentObject);
        }

        /// <summary>
        /// Virtual so subclasses can supply chapter text; this version returns null.
        /// </summary>
        public virtual string GetChapterInfoString ()
		{
			return null;
		}

        public void OnClickSettingsButton(GameEvent evt)
        {
            this.Settings();
        }

		/// <summary>
		/// Schedules ShowPreloader by name on the instance returned by GetInstance after delay
		/// seconds, one second by default.
		/// </summary>
		public void ShowPreloaderWithDelay ( float delay = DELAY_SHOW_PRELOADER)
		{
			Norveren.SceneController sceneController = SceneController.GetInstance ();
			sceneController.Invoke ("ShowPreloader", delay);
		}

		/// <summary>
		/// A second call while the ordinary flag is set returns the existing preloader without
		/// activating it again, but still arms the watchdog if none is pending.
		/// </summary>
		public Preloader ShowPreloader ()
		{
            _ListenGameNoResponse();

            if (_IsShowingPreloader())
            {
                return _preloader;
            }
            _isShowingPreloader = true;
            _ActivatePreloader();
            return _preloader;
        }

        /// <summary>
        /// Refreshes _preloader from Preloader.GetInstance on each activation, so later SetText
        /// calls use the current instance.
        /// </summary>
        private void _ActivatePreloader()
        {
            _preloader = Preloader.GetInstance();
            _preloader.Activate();
        }

        private void _DeActivatePreloader()
        {
            _preloader = Preloader.GetInstance();
            _preloader.Hide();
        }

        public void HidePreloaderWithDelay (float delay = DELAY_HIDE_PRELOADER)
		{
			Norveren.SceneController sceneController = SceneController.GetInstance ();
			sceneController.Invoke ("HidePreloader", delay);
		}

		/// <summary>
		/// Clears the account-update request and cancels the watchdog; the preloader stays up if an
		/// ordinary ShowPreloader request is still open.
		/// </summary>
		private void _HidePreloaderUpdateAccount ()
		{
            CancelInvoke("_HandlerGameNotResponse");
			_isShowingPreloaderForUpdateAccount = false;
			if (_IsShowingPreloader ()) {
				return;
			}
            _DeActivatePreloader();
		}

		/// <summary>
		/// Example: ShowPreloader during an account update, then HidePreloader. The ordinary flag
		/// is cleared but the preloader stays up until _HidePreloaderUpdateAccount runs, which then
		/// finds no ordinary request and hides it.
		/// </summary>
		public void HidePreloader ()
		{
            CancelInvoke("_HandlerGameNotResponse");
            if (_IsShowingPreloaderForUpdateAccount ()) {
				_isShowingPreloader = false;
				return;
			}

			if (!_IsShowingPreloader ()) {
				return;
			}

			_isShowingPreloader = false;
            _DeActivatePreloader();
		}


        /// <summary>
        /// Hides at once whatever the flags say and clears the ordinary flag; the account-update
        /// flag keeps its value.
        /// </summary>
        public void HidePreloaderImidiate()
        {
            CancelInvoke("_HandlerGameNotResponse");
            _isShowingPreloader = false;
            _DeActivatePreloader();
        }


        private bool _IsShowingPreloader ()
		{
            return _isShowingPreloader;
		}

		private bool _IsShowingPreloaderForUpdateAccount ()
		{
			return _isShowingPreloaderForUpdateAccount;
		}

		/// <summary>
		/// Stopping coroutines here also ends any _LoadSceneCoroutine still waiting for load
		/// progress.
		/// </summary>
		protected void OnDestroy ()
		{
			StopAllCoroutines ();
			if (_world == null) {
				return;
			}
			_world.RemoveListener ("on_first_check_internet", OnFirstCheckInternet);
			_internetService.RemoveListener ("on_internet_enabled", OnChangeInternetState);
			_world.RemoveListener ("on_start_updating_storage", OnStartUpdateStorage);
			_world.RemoveListener ("on_finish_updating_storage", OnFinishUpdateStorage);
		}

		/// <summary>
		/// The start event goes out before the coroutine begins, so listeners see it before any
		/// loading frame.
		/// </summary>
		public void LoadScene (string nameScene)
		{
			Dispatch (EVENT_ON_START_LOAD_LEVEL, new GameEvent (nameScene));
			StartCoroutine (_LoadSceneCoroutine (nameScene));
		}

		/// <summary>
		/// Adds the same Mobile suffix that _LoadSceneCoroutine uses; for example, Menu becomes
		/// MenuMobile.
		/// </summary>
		public string GetFullSceneName (string sceneName)
		{
			return sceneName + "Mobile";
		}

		private static IEnumerator _LoadSceneCoroutine (string nameScene)
		{
			AsyncOperation ao = Application.LoadLevelAsync (nameScene + "Mobile");

			// Holding activation lets the load run in the background without switching scenes
			// until progress reaches the threshold.
			ao.allowSceneActivation = false;

			while (ao.progress < MAXIMUM_LOAD_LEVEL_PROGRESS) {
				yield return new WaitForEndOfFrame ();
			}

			ao.allowSceneActivation = true;

			yield return null;
		}
	}
}
