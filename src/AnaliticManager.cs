using Norveren;
using Norveren.Analitic;
using Norveren.Event;
using Product = Norveren.Cloud.Shop.Product;

/// <summary>
/// Reports to Google Analytics the events of the scene controller it is added to that no game
/// component listens to. A scene load is logged as a screen; every other event as an event of the
/// category "Game" or, in the tutorial, "Tutorial", with the event name as the action and the
/// event's target (a product's object name, a level or race name, an error id) as the label.
/// </summary>
public class AnaliticManager : SceneComponent
{
	private const string CATEGORY_GAME = "Game";
	private const string CATEGORY_TUTORIAL = "Tutorial";

	private static readonly string[] EVENTS_TO_LOG = {
		Game.SceneController.EVENT_ON_PURCHASE_SUCCESS,
		Game.SceneController.EVENT_ON_REAL_PURCHASE_SUCCESS,
		Game.SceneController.EVENT_ON_FINISH_TUTORIAL,
		Game.SceneController.EVENT_ON_ENTER_SHOP,
		Game.SceneController.EVENT_ON_ENTER_SHOP_FROM_INVENTORY,
		Game.SceneController.EVENT_ON_OPEN_BUY_DIALOG,
		Game.SceneController.EVENT_ON_CANCEL_BUY_DIALOG,
		Game.SceneController.EVENT_ON_SENT_INVITE,
		Game.SceneController.EVENT_ON_INSTALL_APP,
		Game.SceneController.EVENT_ON_PLAY_CAMPAIGN_LEVEL,
		Game.SceneController.EVENT_ON_OPEN_CAMPAIGN,
		Game.SceneController.EVENT_ON_CHANGE_RACE,
		Game.SceneController.EVENT_ON_START_PVP,
		Game.SceneController.EVENT_ON_START_ARENA,
		Game.SceneController.EVENT_ON_COMPLETE_ARENA_FIGHT,
		Game.SceneController.EVENT_ON_COMPLETE_PVP_FIGHT,
		Game.SceneController.EVENT_ON_SERVER_ERROR
	};

	private string _category;

	public void Initialize(bool isTutorial)
	{
		_category = isTutorial ? CATEGORY_TUTORIAL : CATEGORY_GAME;
		// Added to the controller's own object; the tutorial scene holds a second controller, so
		// GetInstance could name the wrong one.
		Norveren.SceneController controller = GetComponent<Norveren.SceneController>();
		controller.AddListener(Game.SceneController.EVENT_ON_START_LOAD_LEVEL, _OnStartLoadLevel);
		foreach (string eventType in EVENTS_TO_LOG)
		{
			string action = eventType;
			controller.AddListener(eventType, evt => _LogEvent(action, evt));
		}
	}

	private void _OnStartLoadLevel(GameEvent evt)
	{
		Analitic.GetInstance().LogScreen(evt.Target.ToString());
	}

	private void _LogEvent(string action, GameEvent evt)
	{
		Analitic.GetInstance().LogEvent(_category, action, _GetLabel(evt.Target), 0);
	}

	private string _GetLabel(object target)
	{
		if (target is Product)
		{
			return ((Product)target).obj;
		}
		return target == null ? string.Empty : target.ToString();
	}
}
