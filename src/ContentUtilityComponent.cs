/*
 * Drives the main menu's UI motion with iTween: the stats panel, the hero, the column of menu
 * buttons, the options button and the side hint arrows, all in response to two bottom sliding
 * panels. Start hooks the same handlers to both panels and parks the options button at its hidden
 * point. When either panel opens, the buttons snap to the closed point, the hero is teleported
 * away after 0.5 s, the options panel shuts and the arrows disappear. When a panel starts closing,
 * the hero and stats slide back, the scene controller's back and options buttons swap, and the two
 * button holders trade places. The arrows return once the panel has fully closed.
 */
using Norveren;
using System.Collections.Generic;
using UnityEngine;

public class ContentUtilityComponent : SceneComponent
{

    /// <summary>
    /// Only their enabled flag is touched, through ShowHintArrows.
    /// </summary>
    public List<UISprite> sideArrowsSprites;
    public BottomSlidingPanelComponent slidingPanel;
    /// <summary>
    /// Wired to exactly the same handlers as slidingPanel, so opening or closing either panel has
    /// the same effect.
    /// </summary>
    public BottomSlidingPanelComponent cloudStatisticsSlidingPanel;
    public UnityEngine.GameObject statsPanel;
    public Transform statsClosedPositionPoint;
    public Transform statsOpenedPositionPoint;
    public Transform buttonsClosedPositionPoint;
    public Transform buttonsOpenedPositionPoint;
    public Transform heroWrapper;
    public Transform heroWrapperMainPosition;
    public Transform heroHiddenPosition;
    public Transform heroVisiblePosition;
    public float mainInterfaceShowTime;
    public SlidingPanel optionsSlidingPanel;
    /// <summary>
    /// Duration of every stats-panel tween, both the ones toward points and the relative moves.
    /// </summary>
    public float stabilizationTime = 0.5f;
    /// <summary>
    /// Extra start delay added per button in ShowButtons, so buttons arrive one after another.
    /// </summary>
    public float buttonsAppearTimeDelta = 0.2f;
    /// <summary>
    /// World-space drop between stacked buttons: with 0.21 the third button sits 0.42 below the
    /// open or closed point.
    /// </summary>
    public float buttonsVerticalOffset = 0.21f;

    public List<GameObject> buttons;

    public GameObject statisticCloudSliderVisiblePosition;
    public GameObject statisticSliderContent;

    public GameObject optionsAvatarsVisiblePosition;
    public GameObject optionsAvatarsPanel;

    public Transform optionsButtonVisiblePosition;
    public Transform optionsButtonHiddenPosition;

    public GameObject optionsButton;

    public GameObject backButton;

    /// <summary>
    /// Both hides use delay 0 but still tween over mainInterfaceShowTime, so the button slides away
    /// rather than vanishing.
    /// </summary>
    private void Start()
    {
        // Subscribing here, before any panel moves, means no open or close event is missed.
        InitializeEvents();
		HideOptionsButton(0f);
		HideBackButton(0f);
    }

    private void OnPanelMissionStartClosing()
    {
        ShowStats(0.5f);
    }

    private void OnPanelMissionStartOpened()
    {
        HideUpStats();
    }

    /// <summary>
    /// OnPanelStartClosing gets two handlers per panel: one restores hero and buttons, the other
    /// brings the stats back in.
    /// </summary>
    private void InitializeEvents()
    {
        slidingPanel.OnPanelOpened += HandlePanelOpened;
        slidingPanel.OnPanelClosed += HandlePanelClosed;
        slidingPanel.OnPanelStartClosing += HandlePanelStartClosing;
        slidingPanel.OnPanelStartOpening += OnPanelMissionStartOpened;
        slidingPanel.OnPanelStartClosing += OnPanelMissionStartClosing;

        cloudStatisticsSlidingPanel.OnPanelOpened += HandlePanelOpened;
        cloudStatisticsSlidingPanel.OnPanelClosed += HandlePanelClosed;
        cloudStatisticsSlidingPanel.OnPanelStartClosing += HandlePanelStartClosing;
        cloudStatisticsSlidingPanel.OnPanelStartOpening += OnPanelMissionStartOpened;
        cloudStatisticsSlidingPanel.OnPanelStartClosing += OnPanelMissionStartClosing;
    }

    /// <summary>
    /// The first two children of buttons[0] are moved to the closed point separately, and then
    /// every entry in the list is moved as well. This happens before the hero is hidden and the
    /// options panel is closed.
    /// </summary>
    private void HandlePanelOpened()
    {
        Debug.Log("HandlePanelOpened");
        HideButtons(buttons[0].transform.GetChild(0).gameObject);
        HideButtons(buttons[0].transform.GetChild(1).gameObject);
        // Passing a delay picks the overload that schedules the hide, so the hero stays for 0.5 s
        // while the panel settles.
        _HideHero(0.5f);
        HideButtons();
        CloseOptionsPanel();
        ShowHintArrows(false);
    }

    /// <summary>
    /// This casts the shared SceneController instance to MainSceneController, and the cast throws
    /// if the scene uses another controller type.
    /// </summary>
    private void HandlePanelStartClosing()
    {
        ShowHero();
        MainSceneController mSceneController = (MainSceneController) SceneController.GetInstance();
        mSceneController.buttonBack.SetActive(false);
        mSceneController.buttonOptions.SetActive(true);
        HideButtons(mSceneController._buttonHolderTwo);
        // With delay 0 the group still waits buttonsAppearTimeDelta, which is 0.2 s by default,
        // because the overload adds it.
        ShowButtons(0.0f, mSceneController._buttonHolderOne);
    }

    private void HandlePanelClosed()
    {
        ShowHintArrows(true);
    }

    /// <summary>
    /// The panel is first snapped to the closed point, so the spring always starts from there,
    /// whatever the panel's current position.
    /// </summary>
    public void ShowStats(float delay)
    {
        statsPanel.transform.position = statsClosedPositionPoint.position;
        iTween.MoveTo(statsPanel, iTween.Hash("position", statsOpenedPositionPoint,
                                                                     "time", stabilizationTime, "easetype", iTween.EaseType.spring, "delay", delay));
    }

    private void HideStats()
    {
        iTween.MoveTo(statsPanel, iTween.Hash("position", statsClosedPositionPoint,
                                                 "time", stabilizationTime, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// The panel rises one world unit from where it stands, and statsClosedPositionPoint is moved
    /// to that spot. The next ShowStats therefore starts from the raised point: with the panel at
    /// (0,0,0) both become (0,1,0).
    /// </summary>
    private void HideUpStats()
    {
        Vector3 loweredPosition = statsPanel.transform.position + Vector3.up;
        statsClosedPositionPoint.position = loweredPosition;

        iTween.MoveTo(statsPanel, iTween.Hash("position", loweredPosition,
                                                "time", stabilizationTime, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// This is a relative move: the tween target is the current position plus moveDirection, and z
    /// is kept.
    /// </summary>
    private void MoveStats(Vector2 moveDirection)
    {
        Vector3 movingTo = statsPanel.transform.position;
        movingTo.x = moveDirection.x;
        movingTo.y = moveDirection.y;

        iTween.MoveTo(statsPanel, iTween.Hash("position", statsPanel.transform.position + (Vector3) moveDirection,
                                                                     "time", stabilizationTime, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// Same relative spring move as MoveStats, applied to any object.
    /// </summary>
    private void MoveItem(GameObject item, Vector2 moveDirection)
    {
        Vector3 movingTo = statsPanel.transform.position;
        movingTo.x = moveDirection.x;
        movingTo.y = moveDirection.y;

        iTween.MoveTo(item, iTween.Hash("position", item.transform.position + (Vector3)moveDirection,
                                                                     "time", stabilizationTime, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// The position argument is the Transform itself, so the tween heads for the main hero point
    /// after the given delay.
    /// </summary>
    public void ShowHeroFirstTime(float delay)
    {
        iTween.MoveTo(heroWrapper.gameObject, iTween.Hash("position", heroWrapperMainPosition,
                                                            "time", mainInterfaceShowTime, "easetype", iTween.EaseType.spring, "delay", delay));
    }

    public void ShowHero()
    {       
        iTween.MoveTo(heroWrapper.gameObject, iTween.Hash("position", heroVisiblePosition.position,
                                                            "time", mainInterfaceShowTime, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// Invoke can only call a method without arguments, so the parameterless _HideHero below is the
    /// one that runs after delay seconds.
    /// </summary>
    private void _HideHero(float delay)
    {
        Invoke("_HideHero", delay);
    }

    private void _HideHero()
    {
        // The hero is placed directly, with no tween, so it disappears at once.
        heroWrapper.position = heroHiddenPosition.position;
    }

    /// <summary>
    /// Each button is stacked one buttonsVerticalOffset lower than the one before, and its delay
    /// grows before the tween starts. With delay 0.5 and three buttons the targets are y, y-0.21
    /// and y-0.42, and the delays are 0.7, 0.9 and 1.1.
    /// </summary>
    public void ShowButtons(float delay)
    {
        float delayToTween = delay;
        float verticalOffset = 0f;
        foreach (GameObject b in buttons)
        {
            Vector3 buttonOpeningPosition = new Vector3(buttonsOpenedPositionPoint.position.x,
                                                        buttonsOpenedPositionPoint.position.y - verticalOffset,
                                                        buttonsOpenedPositionPoint.position.z);
            verticalOffset += buttonsVerticalOffset;
            delayToTween += buttonsAppearTimeDelta;
            iTween.MoveTo(b, iTween.Hash("position", buttonOpeningPosition,
                                        "time", mainInterfaceShowTime, "easetype", iTween.EaseType.spring, "delay", delayToTween));
        }
    }

    /// <summary>
    /// The whole group goes to the opened point with no vertical shift, after delay plus one
    /// buttonsAppearTimeDelta.
    /// </summary>
    public  void ShowButtons(float delay, GameObject groupButtons){
        float delayToTween = delay;
        float verticalOffset = 0f;
        Vector3 buttonOpeningPosition = new Vector3(buttonsOpenedPositionPoint.position.x,
            buttonsOpenedPositionPoint.position.y - verticalOffset,
            buttonsOpenedPositionPoint.position.z);
        verticalOffset += buttonsVerticalOffset;
        delayToTween += buttonsAppearTimeDelta;

        iTween.MoveTo(groupButtons, iTween.Hash("position", buttonOpeningPosition,
            "time", mainInterfaceShowTime, "easetype", iTween.EaseType.spring, "delay", delayToTween));
    }

    /// <summary>
    /// Time 0 makes these moves effectively instant. The same downward stacking as ShowButtons
    /// keeps the buttons in their places at the closed point.
    /// </summary>
    private void HideButtons()
    {
        float verticalOffset = 0f;
        foreach (GameObject b in buttons)
        {
            Vector3 buttonOpeningPosition = new Vector3(buttonsClosedPositionPoint.position.x,
                                                        buttonsClosedPositionPoint.position.y - verticalOffset,
                                                        buttonsClosedPositionPoint.position.z);
            verticalOffset += buttonsVerticalOffset;
            iTween.MoveTo(b, iTween.Hash("position", buttonOpeningPosition,
                                        "time", 0f, "easetype", iTween.EaseType.spring));
        }
    }

    /// <summary>
    /// The group goes to the closed point unshifted, in zero time.
    /// </summary>
    public  void HideButtons(GameObject groupButtons)
    {
        float verticalOffset = 0f;
        Vector3 buttonOpeningPosition = new Vector3(buttonsClosedPositionPoint.position.x,
            buttonsClosedPositionPoint.position.y - verticalOffset,
            buttonsClosedPositionPoint.position.z);
        verticalOffset += buttonsVerticalOffset;
        iTween.MoveTo(groupButtons, iTween.Hash("position", buttonOpeningPosition,
            "time", 0f, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// Linear easing here, unlike the spring used for stats, hero and buttons.
    /// </summary>
    public void ShowAvatarPanel(float delay)
    {
        iTween.MoveTo(optionsAvatarsPanel, iTween.Hash("position", optionsAvatarsVisiblePosition.transform.position,
                                                "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear, "delay", delay));
    }

    public void ShowStatisticPanel(float delay)
    {
        iTween.MoveTo(statisticSliderContent, iTween.Hash("position", statisticCloudSliderVisiblePosition.transform.position,
                                              "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear, "delay", delay));
    }

    /// <summary>
    /// Invoke calls the method by its name string, so renaming _ShowBackButton would silently break
    /// this.
    /// </summary>
    public void ShowBackButton(float delay)
    {
        Invoke("_ShowBackButton",delay);
    }

	/// <summary>
	/// The object moved is optionsButton, sent to optionsButtonHiddenPosition.
	/// </summary>
	public void HideBackButton(float delay)
	{
		iTween.MoveTo(optionsButton, iTween.Hash("position", optionsButtonHiddenPosition.position,
		                                         "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear,"delay",delay));
	}

    /// <summary>
    /// This runs through the name-based Invoke in ShowBackButton and tweens optionsButton to its
    /// visible point.
    /// </summary>
    private void _ShowBackButton()
    {
    
		Debug.Log("ShowBackButton");
        iTween.MoveTo(optionsButton, iTween.Hash("position", optionsButtonVisiblePosition.position,
                                                "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear));
		
    }

    /// <summary>
    /// Invoke accepts only argument-less methods, so the private overload below runs after the
    /// delay.
    /// </summary>
    public void ShowOptionsButton(float delay)
    {
        Invoke("ShowOptionsButton", delay);       
    }

    private void ShowOptionsButton()
    {
        iTween.MoveTo(optionsButton, iTween.Hash("position", optionsButtonVisiblePosition.position,
                                                "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear));
    }

    public void HideOptionsButton(float delay)
    {
        iTween.MoveTo(optionsButton, iTween.Hash("position", optionsButtonHiddenPosition.position,
                                                "time", mainInterfaceShowTime, "easetype", iTween.EaseType.linear, "delay", delay));
    }

    /// <summary>
    /// This closes at once, with no animation, while the sliding panel is still opening.
    /// </summary>
    private void CloseOptionsPanel()
    {
        optionsSlidingPanel.ClosePanelImmideatly();
    }

    /// <summary>
    /// Sets the same visibility on every arrow sprite; an empty list does nothing.
    /// </summary>
    public void ShowHintArrows(bool isShow)
    {
        foreach (UISprite sArrow in sideArrowsSprites)
        {
            sArrow.enabled = isShow;
        }
    }
}
