using UnityEngine;
using Norveren;
using Game;
using Norveren.Event;

public class ReconnectorComponent : SceneComponent {
    private const float RECONNECT_INTERVAL = 5f;
    private const float MAX_PING_TO_OPPONENT = 5f;
    private const float MAX_TIME_WAIT_FOR_ENABLE_INTERNET = 70f;
    private const float MAX_TIME_WAIT_FOR_OPPONENT_RECONNECT = 70f;
    public const float OPPONENT_CLOSE_GAME_FORCE_DELAY = 10f;
    private GameServerPlayersActivity _gameServerPlayersActivity;
    private InternetServiceComponent _internetService;
    private OnlinePlayerController _controller;
    private ServerInteraction _serverInteractor;

    public ReconnectorComponent() {}

    public void InitializeReconnectorComponent() {
        _controller = (OnlinePlayerController)Norveren.SceneController.GetInstance();
        _internetService = InternetServiceComponent.GetInstance();
        _InitializeGameServerPlayersActivity();
        _serverInteractor = _controller.serverInteractor;
        _controller.AddListener("on_reconnected", _OnReconnected);
        _controller.AddListener("on_opponent_lived", _OnOpponentLived);
        World.GetInstance().AddListener("OnPvpGamerFinished", _OnGameFinished);
    }

    public GameServerPlayersActivity GetGameServerPlayersActivity() {
        return _gameServerPlayersActivity;
    }

    private void _OnChangeGameServerPlayerActivity(GameEvent evt) {
        bool playerActivityState = (bool)evt.Target;
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnChangeGameServerPlayerActivity playerActivityState =" + playerActivityState);
        #endif
        if (!playerActivityState) {
            HandlerGameServerPlayerLostActivity();
        }
    }

    public void HandlerGameServerPlayerLostActivity() {
        #if DEBUG
        Debug.Log("ReconnectorComponent::HandlerGameServerPlayerLostActivity");
        #endif
        _controller.serverInteractor.CloseConnectionToServer();
        _controller.StopOnlineGameTimer();
        _ShowReconnectPlayerDialog();
        _CheckInternetForReconnect();
    }

    private void _OnCheckInternetForReconnectFinished(GameEvent evt) {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnCheckInternetForReconnectFinished");
        #endif
        bool hasInternet = (bool)evt.Target;
        if (!hasInternet) {
            return;
        }
        CancelInvoke("_HandlerInternetNotEnabledAlong");
        _DisableCheckInternetForReconnect();
        _ReconnectRequest();
    }

    private void _HandlerInternetNotEnabledAlong() {
        CancelInvoke("_CheckInternet");
        _CancelReconnectingWithPlayerProblem();
    }

    private void _OnReconnected(GameEvent evt) {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnReconnected");
        #endif

        bool success = (bool)evt.Target;
        CancelInvoke("_HandlerOpponentCloseGameForce");
        if (success) {
            _controller.SetReconnectedPlayer(true);
            CancelInvoke("_HandlerFailReconnectRequest");
            _ApplyOpponentStrokeAfterReconnect();
        }
    }

    private void _HandlerFailReconnectRequest() {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_HandlerFailReconnectRequest");
        #endif
        _CancelReconnectingWithPlayerProblem();
    }

    private void _OnApplyOpponentStrokeAfterReconnect(GameEvent evt) {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnApplyOpponentStrokeAfterReconnect");
        #endif
        _DisableListenerOfApplyOpponentStrokeAfterReconnect();
        _GetPlayerInfo();
    }

    private void _OnGetPlayerInfoFinished(GameEvent evt) { // on_receive_player_info
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnGetPlayerInfoFinished");
        #endif
        bool isPlayerStroke = (bool)evt.Target;
        _controller.isWaitingForMoveConfirm = false;
        SoundManager.GetInstanse().AllowPlaySounds();
        _DisableListenerOfGetPlayerInfo();
        _SetCurrentTurn(isPlayerStroke);
        _SendMessageToOpponentAboutSuccessReconnect();
    }

    private void _OnOpponentReceiveInfoAboutReconnectPlayer(GameEvent evt) {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnOpponentReceiveInfoAboutReconnectPlayer");
        #endif
        _DisableListenerOpponentReceiveInfoPlayerReconnect();
        CancelInvoke("_HandlerOpponentNotReceiveInfoAboutReconnectPlayer");
        _HideReconnectDialog();
        _controller.ResetOnlineGameTimer();
        _gameServerPlayersActivity.StartDetectGameServerActivity();
    }

    private void _HandlerOpponentNotReceiveInfoAboutReconnectPlayer() {
        _CancelReconnectingWithOpponentProblem();
    }

    private void _CancelReconnectingWithPlayerProblem() {
        DestroyImmediate(_gameServerPlayersActivity);
        _HideReconnectDialog();
        _controller.HandlePlayerInternetProblem();
    }

    private void _DisableListenerOfGetPlayerInfo() {
        _controller.RemoveListener("on_receive_player_info", _OnGetPlayerInfoFinished);
    }

    private void _SendMessageToOpponentAboutSuccessReconnect() {
        _controller.AddListener("event_that_opponent_responce_to_player", _OnOpponentReceiveInfoAboutReconnectPlayer);
        _serverInteractor.SendMessageAboutSuccessReconnect(true, _controller.CurrentTurn);
        Invoke("_HandlerOpponentNotReceiveInfoAboutReconnectPlayer", MAX_PING_TO_OPPONENT);
    }

    private void _DisableListenerOpponentReceiveInfoPlayerReconnect() {
        _controller.RemoveListener("event_that_opponent_responce_to_player", _OnOpponentReceiveInfoAboutReconnectPlayer);        
    }

    private void _HideReconnectDialog() {
        _controller.HideReconnectDialog();
    }

    private void _SetCurrentTurn(bool isPlayerStroke) {
        if(isPlayerStroke && !_controller.IsPlayersTurn()) {
            _controller.CurrentTurn = _controller.playerIndex;
        } else if (!isPlayerStroke && _controller.IsPlayersTurn()) {
            _controller.CurrentTurn = _controller.GetOpponentIndex();
        }
    }

    private void _DisableListenerOfApplyOpponentStrokeAfterReconnect() {
        _controller.RemoveListener("on_apply_opponent_stroke_after_reconnect", _OnApplyOpponentStrokeAfterReconnect);
    }

    private void _InitializeGameServerPlayersActivity() {
        _gameServerPlayersActivity = base.gameObject.AddComponent<GameServerPlayersActivity>();
        _gameServerPlayersActivity.Initialize(_controller);
        _AddListenerGameServerPlayersActivity();
    }

    private void _AddListenerGameServerPlayersActivity() {
        _gameServerPlayersActivity.AddListener("on_change_game_server_player_activity", _OnChangeGameServerPlayerActivity);
        _gameServerPlayersActivity.AddListener("on_change_game_server_opponent_activity", _OnChangeGameServerOpponentActivity);
    }

    private void _CheckInternetForReconnect() {
        _internetService.AddListener("on_internet_state_completed", _OnCheckInternetForReconnectFinished);
        Invoke("_HandlerInternetNotEnabledAlong", MAX_TIME_WAIT_FOR_ENABLE_INTERNET);
        InvokeRepeating("_CheckInternet", 0f, RECONNECT_INTERVAL);
    }

    private void _DisableCheckInternetForReconnect() {
        _internetService.RemoveListener("on_internet_state_completed", _OnCheckInternetForReconnectFinished);
        CancelInvoke("_CheckInternet");        
    }

    private void _CheckInternet() {
        _internetService.CheckInternet();
    }

    private void _ShowReconnectPlayerDialog() {
        _controller.ShowReconnectPlayerDialog();
    }

    private void _ShowReconnectOpponentDialog() {
        _controller.ShowReconnectOpponentDialog();
    }

    private void _ApplyOpponentStrokeAfterReconnect() {
        _controller.AddListener("on_apply_opponent_stroke_after_reconnect", _OnApplyOpponentStrokeAfterReconnect);
        string idRoom = PlayerPrefs.GetString("idRoom");
        string lastIdHistory = _controller._GetLastIdHistory();
        if(string.IsNullOrEmpty(lastIdHistory)) {
            _serverInteractor.SendRequestHistoryByIdRoom(idRoom);            
        } else {
            _serverInteractor.SendRequestHistoryByIdHistory(lastIdHistory);
        }
    }

    private void _GetPlayerInfo() {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_GetPlayerInfo");
        #endif
        _controller.AddListener("on_receive_player_info", _OnGetPlayerInfoFinished);
        _serverInteractor.SendRequestGetPlayerInfo();
    }

    private void _ReconnectRequest() {
        _controller.ReconnectRequest();
        Invoke("_HandlerFailReconnectRequest", MAX_PING_TO_OPPONENT);        
    }

    private void _CheckIsServerDown() {
        _serverInteractor.AddListener("on_net_action", _OnServerResponceSuccess);
        _serverInteractor.SendPing(false);
        Invoke("_HandlerServeNotRestonce", MAX_PING_TO_OPPONENT);
    }
    
    private void _HandlerServeNotRestonce() {
        _serverInteractor.RemoveListener("on_net_action", _OnServerResponceSuccess);
        DestroyImmediate(_gameServerPlayersActivity);
        _controller.ShowError("Server is down");
    }

    private void _OnServerResponceSuccess(GameEvent evt) {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnServerResponceSuccess");
        #endif
        _serverInteractor.RemoveListener("on_net_action", _OnServerResponceSuccess);
    }

    private void _OnChangeGameServerOpponentActivity(GameEvent evt) {
        bool opponentActivityState = (bool)evt.Target;
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnChangeGameServerOpponentActivity opponentActivityState =" + opponentActivityState);
        #endif
        if (!opponentActivityState) {
            _HandlerGameServerOpponentLostActivity();
        }
    }

    private void _HandlerGameServerOpponentLostActivity() {
        _ShowReconnectOpponentDialog();
        _WaitForOpponentReconnect();
    }

    private void _WaitForOpponentReconnect() {
        #if DEBUG
        Debug.Log("ReconnectorComponent::_WaitForOpponentReconnect");
        #endif

        _controller.AddListener("event_that_opponent_reconnect_success", _OnPlayerReceiveInfoAboutOpponentReconnectSuccess);
        Invoke("_HandlerOpponentFailReconnected", MAX_TIME_WAIT_FOR_OPPONENT_RECONNECT);
        Invoke("_CheckCaseOfQuicklySwitchInternetOniOS", OPPONENT_CLOSE_GAME_FORCE_DELAY);
    }

    private void _CheckCaseOfQuicklySwitchInternetOniOS() {
        _controller.AddListener("on_receive_ping_responce", _OnOpponentRepairConnectAfterQuicklySwitchInternet);
        _serverInteractor.SendPing(true);
    }

    private void _OnOpponentRepairConnectAfterQuicklySwitchInternet(GameEvent evt) {
        _controller.RemoveListener("on_receive_ping_responce", _OnOpponentRepairConnectAfterQuicklySwitchInternet);
        _OnPlayerReceiveInfoAboutOpponentReconnectSuccess(new GameEvent());
    }

    private void _OnPlayerReceiveInfoAboutOpponentReconnectSuccess(GameEvent evt) {
        CancelInvoke("_CheckCaseOfQuicklySwitchInternetOniOS");
        #if DEBUG
        Debug.Log("ReconnectorComponent::_OnPlayerReceiveInfoAboutOpponentReconnectSuccess");
        #endif
        _controller.RemoveListener("event_that_opponent_reconnect_success", _OnPlayerReceiveInfoAboutOpponentReconnectSuccess);
        CancelInvoke("_HandlerOpponentFailReconnected");
        _HideReconnectDialog();
        _gameServerPlayersActivity.StartDetectGameServerActivity();
    }

    private void _HandlerOpponentFailReconnected() {
        #if DEBUG
        Debug.Log("_HandlerOpponentFailReconnected");
        #endif
        _CancelWaitOpponentRecconect();
    }

    private void _CancelWaitOpponentRecconect() {
        DestroyImmediate(_gameServerPlayersActivity);
        _controller.HideReconnectDialog();
        _controller.HandleOpponentInternetProblem();
    }

    private void _CancelReconnectingWithOpponentProblem() {
        _CancelWaitOpponentRecconect();
    }

    private void _OnOpponentLived(GameEvent evt) {
        _CheckOpponenLivedReally();
        Invoke("_HandlerOpponentCloseGameForce", OPPONENT_CLOSE_GAME_FORCE_DELAY);
    }

    private void _CheckOpponenLivedReally() {
        _controller.AddListener("on_receive_ping_responce", _OnOpponentResponceSuccessAfterPlayerReceiveDisconnect);
        _serverInteractor.SendPing(true);
    }

    private void _OnOpponentResponceSuccessAfterPlayerReceiveDisconnect(GameEvent evt) {
        _controller.RemoveListener("on_receive_ping_responce", _OnOpponentResponceSuccessAfterPlayerReceiveDisconnect);
        CancelInvoke("_HandlerOpponentCloseGameForce");
    }

    private void _HandlerOpponentCloseGameForce() {
        DestroyImmediate(_gameServerPlayersActivity);
        _controller.HandlerOpponentCloseGameForce();
    }

    private void _OnGameFinished(GameEvent evt) {
        DestroyImmediate(_gameServerPlayersActivity);
        DestroyImmediate(this);
    }

    private void OnDestroy() {
        if (_internetService != null) {
            _DisableCheckInternetForReconnect();
        }
    }

}
