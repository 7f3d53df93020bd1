// Scene table: MainMobile, the main menu.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        [Scene("MainMobile")]
        private static void MainMobile()
        {
            // The sound manager is built first and outside the menu's UIRoot. The main-menu music
            // is set as its AudioSource clip.
            GameObject sound = Obj("SoundManager", null, typeof(AudioSource), typeof(SoundManager));
            sound.GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("Music/MainMenu");
            // The sound manager lives on from here into the match scenes, with the sounds they play.
            sound.GetComponent<SoundManager>().magicCheaterSounds = new[] { (AudioClip)Resources.Load("Sounds/MagicCheater", typeof(AudioClip)) };

            // Root carries the UIRoot and the controller, and every menu object below is built
            // under it.
            GameObject root = Obj("MainSceneController", null, typeof(UIRoot), typeof(MainSceneController));
            MainSceneController controller = root.GetComponent<MainSceneController>();
            Obj("Camera", root, typeof(Camera), typeof(UICamera)).GetComponent<UICamera>().enabled = false;
            Obj("Anchor", root);
            Obj("AdColony", root, typeof(MainSceneAdColonyComponent));
            // The money indicator also carries an AudioSource and a volume control. Its coins
            // label is a plain child UILabel.
            GameObject money = Obj("MoneyIndicator", root, typeof(AudioSource), typeof(SoundVolumeControlComponent), typeof(MoneyIndicator));
            money.GetComponent<MoneyIndicator>().scoresLabel = Obj("Coins", money, typeof(UILabel)).GetComponent<UILabel>();

            // A tap anywhere on the tutorial panel sends OnClickTapTutorialButton to root. The
            // controller keeps the panel, and its "Tap to screen" label as the flashing label.
            GameObject tutorial = Obj("TutorialPanel", root, typeof(UIButtonMessage));
            tutorial.GetComponent<UIButtonMessage>().target = root;
            tutorial.GetComponent<UIButtonMessage>().functionName = "OnClickTapTutorialButton";
            GameObject tap = Obj("TapLabel", tutorial, typeof(UILabel));
            tap.GetComponent<UILabel>().text = "Tap to screen";
            Set(controller, "_tutorialPanel", tutorial);
            Set(controller, "_flashingLabel", tap);

            // The carousel: its items in the order of World.Race, named as PlayerPrefs "playersRaceString" names them.
            GameObject heroWrapper = Obj("HeroWrapper", root);
            HeroesSwipePanelComponent heroes = Obj("Heroes", heroWrapper, typeof(HeroesSwipePanelComponent)).GetComponent<HeroesSwipePanelComponent>();
            // The three swipe points lie on the x axis at -2, 0 and 2 in the Heroes object, so the
            // left one sits at (-2, 0, 0).
            heroes.leftPosition = MainPoint("LeftPosition", heroes.gameObject, -2f);
            heroes.centerPosition = MainPoint("CenterPosition", heroes.gameObject, 0f);
            heroes.rightPosition = MainPoint("RightPosition", heroes.gameObject, 2f);
            heroes.items = new List<GameObject>
            {
                Obj("Iron", heroes.gameObject, typeof(Animator), typeof(HeroIdleComponent)),
                Obj("Papirus", heroes.gameObject, typeof(Animator), typeof(HeroIdleComponent)),
            };
            Obj("SceneViewModel", root, typeof(SceneViewModelComponent));

            BackgroundComponent background = Obj("Background", root, typeof(BackgroundComponent)).GetComponent<BackgroundComponent>();
            background.ironBackgroundPanel = Obj("IronBackground", background.gameObject, typeof(UIPanel)).GetComponent<UIPanel>();
            background.papirusBackgroundPanel = Obj("PapirusBackground", background.gameObject, typeof(UIPanel)).GetComponent<UIPanel>();
            background.parallaxLayers = new List<BackgroundParallaxComponent>();
            background.clouds = new List<CloudComponent>();
            for (int i = 1; i <= 2; i++)
            {
                BackgroundParallaxComponent layer = Obj("Parallax" + i, background.gameObject, typeof(BackgroundParallaxComponent)).GetComponent<BackgroundParallaxComponent>();
                // Each layer moves its own transform. Parallax1 runs at speed 1 and Parallax2 at
                // speed 2, and both reset after a distance of 10.
                layer.target = layer.transform;
                layer.speed = i;
                layer.resetDistance = 10f;
                background.parallaxLayers.Add(layer);
                GameObject cloud = Obj("Cloud" + i, background.gameObject, typeof(CloudComponent));
                // This is a world position, x = 3 - 2i: Cloud1 starts at (1, 1, 0) and Cloud2 at
                // (-1, 1, 0).
                cloud.transform.position = new Vector3(3f - 2f * i, 1f, 0f);
                background.clouds.Add(cloud.GetComponent<CloudComponent>());
            }

            // The button groups: ContentUtilityComponent.buttons[0] holds the two holders as its first children.
            GameObject buttons = Obj("Buttons", root);
            Set(controller, "_buttonHolderOne", Obj("ButtonHolderOne", buttons));
            Set(controller, "_buttonHolderTwo", Obj("ButtonHolderTwo", buttons));
            // The back and options buttons sit directly under root, not under Buttons, and
            // ContentUtility later reads them back from the controller.
            Set(controller, "buttonBack", Obj("ButtonBack", root));
            Set(controller, "buttonOptions", Obj("ButtonOptions", root));

            GameObject options = Obj("OptionsPanel", root, typeof(SlidingPanel));
            SlidingPanel optionsPanel = options.GetComponent<SlidingPanel>();
            Set(optionsPanel, "_musicButtonSprite", Obj("MusicButton", options, typeof(UISprite)).GetComponent<UISprite>());
            Set(optionsPanel, "_soundButtonSprite", Obj("SoundButton", options, typeof(UISprite)).GetComponent<UISprite>());
            // The sound panel swaps its music and sound sprites between these on and off names.
            Set(optionsPanel, "_musicButtonOnSpriteName", "music_on");
            Set(optionsPanel, "_musicButtonOffSpriteName", "music_off");
            Set(optionsPanel, "_soundButtonOnSpriteName", "sound_on");
            Set(optionsPanel, "_soundButtonOffSpriteName", "sound_off");

            // The two bottom sliding panels: daily tasks and inventory, and the cloud statistics.
            BottomSlidingPanelComponent missions = Obj("MissionPanel", root, typeof(BottomSlidingPanelComponent), typeof(DailyTasksComponent)).GetComponent<BottomSlidingPanelComponent>();
            // The lookup asks for the base type, so it finds the cloud panel only as long as
            // CloudSlidingPanelComponent derives from BottomSlidingPanelComponent.
            BottomSlidingPanelComponent statistics = Obj("StatisticsPanel", root, typeof(CloudSlidingPanelComponent)).GetComponent<BottomSlidingPanelComponent>();
            // Both panels share the menu's UIRoot.
            missions.rootObject = statistics.rootObject = root.GetComponent<UIRoot>();
            // Each panel starts at its closed point, the missions one 300 below the centre and the
            // statistics one 300 above, and both open at (0, 0).
            missions.transform.localPosition = new Vector3(0f, -300f, 0f);
            missions.closedPositionPoint = MainPoint("MissionPanelClosed", root, 0f, -300f);
            missions.openedPositionPoint = MainPoint("MissionPanelOpened", root, 0f, 0f);
            statistics.transform.localPosition = new Vector3(0f, 300f, 0f);
            statistics.closedPositionPoint = MainPoint("StatisticsPanelClosed", root, 0f, 300f);
            statistics.openedPositionPoint = MainPoint("StatisticsPanelOpened", root, 0f, 0f);
            // The ranking is built inside the statistics panel, which it also keeps as its sliding
            // panel.
            SocialRanking(statistics);
            // The inventory lists into its panel's grid; it lives on the sliding panel, which is up from the start.
            GameObject inventoryPanel = Obj("InventoryPanel", missions.gameObject);
            // UserInventory lives on the missions panel, and its list parent is the Grid object
            // inside the inventory panel.
            missions.gameObject.AddComponent<UserInventory>().dragablePanel = Obj("Grid", inventoryPanel, typeof(UIGrid));
            // The inventory panel is built first and only then switched off, so its grid already
            // exists for UserInventory.
            inventoryPanel.SetActive(false);
            Set(controller, "_inventoryPanel", inventoryPanel);
            GameObject dailyPanel = Obj("DailyTasksPanel", missions.gameObject, typeof(DailyTaskViewSceneComponent));
            Set(controller, "_dailyTasksPanel", dailyPanel);
            DailyTaskViewSceneComponent dailyView = dailyPanel.GetComponent<DailyTaskViewSceneComponent>();
            Set(dailyView, "_collectedStarsLabel", Obj("CollectedStars", dailyPanel, typeof(UILabel)).GetComponent<UILabel>());
            UILabel challenge = Obj("ChallengeInfo", dailyPanel, typeof(UILabel)).GetComponent<UILabel>();
            challenge.text = "Collect 10 stars in matches:";
            Set(dailyView, "_challengeInfoLabel", challenge);
            Set(dailyView, "timeLabel", Obj("Timer", dailyPanel, typeof(UILabel)).GetComponent<UILabel>());
            List<GameObject> days = new List<GameObject>();
            // This builds seven day entries, Day1 to Day7, with labels "Day 1" to "Day 7". Each
            // has its Completed sprite off, and they are kept in day order.
            for (int i = 1; i <= 7; i++)
            {
                GameObject day = Obj("Day" + i, dailyPanel);
                Obj("DayGift", day, typeof(UILabel));
                Obj("DayLabel", day, typeof(UILabel)).GetComponent<UILabel>().text = "Day " + i;
                Obj("Completed", day, typeof(UISprite)).GetComponent<UISprite>().enabled = false;
                Obj("DaySprite", day, typeof(UISprite));
                days.Add(day);
            }
            Set(dailyView, "_dailyTaskDays", days);
            // The gift dialog: its gifts' grid, the video bonus button and the button that closes it.
            GameObject giftDialog = Obj("DailyGiftDialog", dailyPanel, typeof(DailyTaskDialogSceneComponent));
            DailyTaskDialogSceneComponent dialog = giftDialog.GetComponent<DailyTaskDialogSceneComponent>();
            UILabel title = Obj("Title", giftDialog, typeof(UILabel)).GetComponent<UILabel>();
            title.text = "Your daily gift";
            Set(dialog, "_titleDialog", title);
            Set(dialog, "_giftGrid", Obj("Gifts", giftDialog, typeof(UIGrid)).GetComponent<UIGrid>());
            // The bonus button sends its message to the menu root, while OK sends OnClickButtonYes
            // to the dialog itself.
            Set(dialog, "adColonyBonusButton", DailyButton("BonusButton", giftDialog, root, "OnClickAdColonyBonusButton", "x2 for a video"));
            DailyButton("OkButton", giftDialog, giftDialog, "OnClickButtonYes", "OK");
            // The dialog is switched off only after all its children and fields are set.
            giftDialog.SetActive(false);

            ContentUtilityComponent content = Obj("ContentUtility", root, typeof(ContentUtilityComponent)).GetComponent<ContentUtilityComponent>();
            content.slidingPanel = missions;
            content.cloudStatisticsSlidingPanel = statistics;
            content.heroWrapper = heroWrapper.transform;
            content.mainInterfaceShowTime = 1f;
            // The hero wrapper is hidden at (0, -5) in root.
            content.heroHiddenPosition = MainPoint("HeroHiddenPosition", root, 0f, -5f);
            // Buttons is the only element, so the two holders are reached through it.
            content.buttons = new List<GameObject> { buttons };
            // These read the fields that the Set calls above filled in, so those calls must come
            // first, or both would be null here.
            content.optionsButton = controller.buttonOptions;
            content.backButton = controller.buttonBack;
            content.sideArrowsSprites = new List<UISprite>
            {
                Obj("ArrowLeft", root, typeof(UISprite)).GetComponent<UISprite>(),
                Obj("ArrowRight", root, typeof(UISprite)).GetComponent<UISprite>(),
            };
        }

        /// <summary>A button with its label, sending HANDLER to TARGET.</summary>
        private static GameObject DailyButton(string name, GameObject parent, GameObject target, string handler, string text)
        {
            GameObject button = Obj(name, parent, typeof(UIButtonMessage));
            button.GetComponent<UIButtonMessage>().target = target;
            button.GetComponent<UIButtonMessage>().functionName = handler;
            // The text goes on a child label, unlike EditorButton, which puts its UILabel on the
            // button itself.
            Obj("Label", button, typeof(UILabel)).GetComponent<UILabel>().text = text;
            return button;
        }

        /// <summary>A marker transform at (X, Y) in the parent.</summary>
        private static Transform MainPoint(string name, GameObject parent, float x, float y = 0f)
        {
            GameObject point = Obj(name, parent);
            // This is a local position in the parent, and z is always 0.
            point.transform.localPosition = new Vector3(x, y, 0f);
            return point.transform;
        }
    }
}
