/*
 * Connects the main scene's UI to its controller. On start it listens for the controller's
 * fast-battle and back events, reveals the interface in timed steps and centers the saved hero.
 * Those events swap between two button sets with a delayed back/options switch. Swipes move the
 * hero panel and animate the background with the race taken from the centered hero.
 */
using Norveren;
using Norveren.Event;
using Game.UI;
using UnityEngine;
using Norveren.Cloud.User;
using World = Game.World;

public class SceneViewModelComponent : SceneComponent {

	public HeroesSwipePanelComponent heroSwipePanel;
	public DialogWindow exitConfirmPanel;

	public ContentUtilityComponent contentManager;
	public BackgroundComponent _background;

	private MainSceneController _controller;

	public float swipeTime = 1.0f;


	public override void OnStart() {

		_controller = (MainSceneController)SceneController.GetInstance();
        _controller.AddListener(MainSceneController.ON_CLICK_FAST_BATTLE_BUTTON, _OnClickFastBattleButton);
		_controller.AddListener(MainSceneController.On_CLICK_BACK_BUTTON, _OnClickBackButton);
		_ShowInterfaceFirst();

		// The hint arrows appear one second after start, once the staggered reveal below is
		// underway.
		Invoke("EnableSwipeButtons", 1.0f);

    	// Centers the hero item whose name equals the saved race string; if none matches, the
    	// panel is left unchanged.
    	heroSwipePanel.CenterOnItemByName(PlayerPrefs.GetString ("playersRaceString"));
	}

	/**
	*	ExitDialog
	*/
	public void ShowExitDialog() {
		exitConfirmPanel.ToogleWithScaling();
	}

	public void HideExitDialog () {
		exitConfirmPanel.HideDialogWithScaling();
	} 
    
	private void _ShowInterfaceFirst() {
        _controller.buttonBack.SetActive(false);
        // The staggered delays of 0.1, 0.5, 0.75 and 1 s make the hero, stats, buttons and panels
        // appear one after another.
        contentManager.ShowHeroFirstTime(0.1f);
		contentManager.ShowStats(0.5f);
		contentManager.ShowButtons(0.75f, _controller._buttonHolderOne);
		contentManager.ShowAvatarPanel(1f);

		contentManager.ShowStatisticPanel(1f);

		contentManager.ShowOptionsButton(1f);
	}

    public void ShowInterfaceOne(){
		contentManager.HideOptionsButton(0f);
		// After one second the back button is hidden and the options button shown again;
		// _ShowInterfaceTwo does the reverse.
		Invoke("SwitchOptionsButtonTwo", 1f);
		contentManager.ShowOptionsButton(1.5f);
        contentManager.ShowButtons(0.75f, _controller._buttonHolderOne);
		contentManager.ShowOptionsButton(1f);
	}

	private void SwitchOptionsButtonOne () {
		_controller.buttonBack.SetActive(true);
		_controller.buttonOptions.SetActive(false);
	}

    private void SwitchOptionsButtonTwo (){
        _controller.buttonBack.SetActive(false);
        _controller.buttonOptions.SetActive(true);
    }
    
	private void _ShowInterfaceTwo() {
		contentManager.HideOptionsButton(0f);
		Invoke("SwitchOptionsButtonOne", 1f);
		contentManager.ShowOptionsButton(1.5f);
        contentManager.ShowButtons(0.75f, _controller._buttonHolderTwo);
		contentManager.ShowOptionsButton(1f);
	}

	private void _OnClickFastBattleButton(GameEvent evt) {
        // The options panel is closed at once before the second button set appears.
        contentManager.optionsSlidingPanel.ClosePanelImmideatly();
        _ShowInterfaceTwo();
	}
    
    private void _OnClickBackButton(GameEvent someevent)
    {
        ShowInterfaceOne();
    }
    
	private void EnableSwipeButtons () {
		contentManager.ShowHintArrows(true);
	}

	public void OnSwipe(SwipeDirection swipeDirection)
	{
		if (swipeDirection == SwipeDirection.Left) {
			heroSwipePanel.SwipeItemsToLeft(swipeTime);
		} else if (swipeDirection == SwipeDirection.Right) {
			heroSwipePanel.SwipeItemsToRight(swipeTime);
		}

		// GetCurrentRace is called after the swipe has updated the centered index, so the
		// background gets the new race.
		_background.Animate (swipeDirection, GetCurrentRace());
	}

	public World.Race GetCurrentRace() {
		// The hero index is cast straight to the race enum, so the item order must follow the race
		// values.
		return (World.Race)heroSwipePanel.GetCurrentHeroNumber();
	}
}
