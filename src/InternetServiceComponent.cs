/*
 * Checks whether the internet is reachable by downloading a Google page with WWW and reports each
 * result. GetInstance lazily creates a persistent GameObject holding the component. CheckInternet
 * starts the _CheckInternet coroutine, which passes the result to _CheckChangeStateInternet. That
 * method dispatches EVENT_ON_CHECK_COMPLETED on every check and EVENT_ON_INTERNET_STATE_CHANGE
 * only when the stored flag flips. The flag starts false, so a first success fires a change and a
 * first failure does not.
 */
using Norveren;
using Norveren.Event;
using System.Collections;
using UnityEngine;

/// <summary>
/// Сервис для проверки доступности интернета для игры
/// </summary>
public class InternetServiceComponent : SceneComponent
{
    /// <summary>
    /// The same event is sent for both transitions. The GameEvent payload holds the new state.
    /// </summary>
    public const string EVENT_ON_INTERNET_STATE_CHANGE = "on_internet_enabled";
    public const string EVENT_ON_CHECK_COMPLETED = "on_internet_state_completed";

    /// <summary>
    /// A response already past this many bytes before the coroutine waits counts as an immediate
    /// success.
    /// </summary>
    private const int BYTES_TO_LOAD = 80;

    private bool _isInternetEnabled;

    private static InternetServiceComponent _instance;

    private void Awake()
    {
        // Any component that wakes later replaces the stored instance, including one placed in a
        // scene.
        _instance = this;
    }

    /// <summary>
    /// Статический метод, который позволит создать этот класс ака синглтон
    /// </summary>
    /// <returns></returns>
    public static InternetServiceComponent GetInstance()
    {
        // The double negation applies Unity's bool conversion, so a destroyed instance counts as
        // missing and a new GameObject is created.
        if (!!_instance)
        {
            return _instance;
        }

        GameObject gameObject = new GameObject();
        gameObject.name = "InternetService";
        gameObject.AddComponent<InternetServiceComponent>();

        // AddComponent has already run Awake, which set _instance. This assigns the same component
        // again.
        _instance = gameObject.GetComponent<InternetServiceComponent>();
        DontDestroyOnLoad(gameObject);

        return _instance;
    }

    /// <summary>
    /// Example: results true, true, false give three completed events and two change events, one
    /// for the first check and one for the third.
    /// </summary>
    private void _CheckChangeStateInternet(bool state)
    {
        bool newState = state;

        Debug.Log(string.Concat("InternetServicesComponent [STATE]= ", newState));
        Norveren.Event.GameEvent evt;
        
        evt = new Norveren.Event.GameEvent(newState);
        Dispatch(EVENT_ON_CHECK_COMPLETED, evt);
        
        if (newState)
        {
            if (!(_isInternetEnabled))
            {
                _isInternetEnabled = true;

                evt = new Norveren.Event.GameEvent(_isInternetEnabled);
                Dispatch(EVENT_ON_INTERNET_STATE_CHANGE, evt);
            }

            return;
        }

        if (_isInternetEnabled)
        {
            _isInternetEnabled = false;

            evt = new Norveren.Event.GameEvent(_isInternetEnabled);
            Dispatch(EVENT_ON_INTERNET_STATE_CHANGE, evt);
        }
    }

    public bool IsInternetEnabled()
    {
        return _isInternetEnabled;
    }

    /// <summary>
    /// Запускает проверку доступности интернета
    /// </summary>
    public void CheckInternet()
    {
        Debug.Log(string.Concat("InternetServiceComponent::CheckInternet ",
                                "[Started to check Internet]"));
        StartCoroutine("_CheckInternet");
    }

    private IEnumerator _CheckInternet()
    {
        WWW www = new WWW("https://www.google.com");
        // Checked before the coroutine waits. Unless more than 80 bytes already arrived, the
        // result comes from the finished request below.
        if (www.bytesDownloaded > BYTES_TO_LOAD)
        {
            Debug.Log(string.Concat("InternetServiceComponent::_CheckInternet ",
                                    "[Finished to check Internet]"));
            _CheckChangeStateInternet(true);
            yield break;
        }

        yield return www;

        // A null error after the download counts as reachable.
        bool isError = !(www.error == null);
        _CheckChangeStateInternet(!isError);
    }

    private bool _IsSuccessRequest(WWW www)
    {
        return www.error == null;
    }
}
