// Prefab table: the board's prefabs (cell, unit, bosses and their sounds, tower, spell animations, coins,
// stars, the match result dialog) and the chapter map's (button chunks, friend badges). The arena, the
// tutorial and the level editor use them too.
using System.Collections.Generic;
using GAF.Core;
using Game.Gameplay.Towers;
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        /// <summary>
        /// A board square: its two backgrounds, highlight, shade, star, the sprites of a blocked cell
        /// and the boss's item ("Capsule"); tagged "Cell" with a collider for the editor's drags.
        /// </summary>
        [Prefab("Prefabs/Cell")]
        private static GameObject BoardCell()
        {
            GameObject root = Obj("Cell", null, typeof(BoxCollider), typeof(Cell));
            root.tag = "Cell";
            Cell cell = root.GetComponent<Cell>();
            Set(cell, "_backgroundDark", BoardSprite("BackgroundDark", root));
            Set(cell, "_backgroundLight", BoardSprite("BackgroundLight", root));
            cell.highlightSprite = BoardHidden(Obj("Spritehighlight", root, typeof(UISprite)));
            BoardHidden(Obj("SpriteShadowed", root, typeof(UISprite)));
            BoardHidden(Obj("Star", root, typeof(UISprite)));
            BoardHidden(Obj("StarSprite", root, typeof(UISprite)));
            List<UISprite> blocked = new List<UISprite>();
            for (int i = 1; i <= 4; i++)
            {
                blocked.Add(BoardHidden(Obj("SpriteBlocked" + i, root, typeof(UISprite))).GetComponent<UISprite>());
            }
            Set(cell, "_blockedSprites", blocked);
            BoardHidden(Obj(BossAiMagic.BOSS_ITEM, root, typeof(UISprite)));
            return root;
        }

        /// <summary>
        /// A warrior: its clip (with the ice and star sprites), the selection aura and the star's
        /// place, in that child order (the teleport hides child 1 of the copy it leaves behind).
        /// </summary>
        [Prefab("Prefabs/Unit")]
        private static GameObject BoardUnit()
        {
            GameObject root = Obj("Unit", null, typeof(AudioSource), typeof(Unit));
            Unit unit = root.GetComponent<Unit>();
            GameObject clip = Obj("Clip", root, typeof(GAFBakedMovieClip));
            BoardHidden(Obj("Sprite (IceCube)", clip, typeof(UISprite)));
            BoardHidden(Obj("Sprite", clip, typeof(UISprite)));
            unit.gafMovieClip = clip.GetComponent<GAFBakedMovieClip>();
            BoardHidden(Obj("selection_animation", root));
            Obj("positionStar", root);
            unit.starOnUnitPrefab = (GameObject)Resources.Load("Prefabs/StarOnUnit");
            Set(unit, "_moveUnitSoundList", new List<AudioClip> { (AudioClip)Resources.Load("Sounds/UnitMove", typeof(AudioClip)) });
            Serialized.LeaveEmpty(unit, "cell", "starGameObject");
            return root;
        }

        [Prefab("Prefabs/Mummy", "Prefabs/Berserk", "Prefabs/Dragon", "Prefabs/Anubis")]
        private static GameObject BoardBoss()
        {
            GameObject root = Obj("Boss", null, typeof(BossComponent), typeof(SettingsBossAnimationClipsComponent));
            GameObject clip = Obj(BossComponent.NAME_GAF_BACKED_OBJECT, root, typeof(GAFBakedMovieClip));
            GAFBakedMovieClip movie = clip.GetComponent<GAFBakedMovieClip>();
            movie.AddSequence("Appear", 20);
            movie.AddSequence("Idle", 20);
            movie.AddSequence("Attack", 30);
            movie.AddSequence("Disappear", 20);
            Obj("healthbar", root, typeof(Renderer));
            SettingsBossAnimationClipsComponent clips = root.GetComponent<SettingsBossAnimationClipsComponent>();
            clips.appearAnimationClipName = "Appear";
            clips.disappearAnimationClipName = "Disappear";
            clips.idleAnimationClipsName = new List<string> { "Idle" };
            clips.attackAnimationClipName = new List<string> { "Attack" };
            clips.numberClipForDispatchEventAttack = new List<uint> { 15 };
            Serialized.LeaveEmpty(root.GetComponent<BossComponent>(), "cell");
            return root;
        }

        [Prefab("Prefabs/Sounds/MummySoundPacket")]
        private static GameObject BoardMummySounds()
        {
            return BoardBossSounds<MummySoundPacketComponent>("MummySoundPacket");
        }

        [Prefab("Prefabs/Sounds/BerserkSoundPacket")]
        private static GameObject BoardBerserkSounds()
        {
            return BoardBossSounds<BerserkSoundPacketComponent>("BerserkSoundPacket");
        }

        [Prefab("Prefabs/Sounds/DragonSoundPacket")]
        private static GameObject BoardDragonSounds()
        {
            return BoardBossSounds<DragonSoundPacketComponent>("DragonSoundPacket");
        }

        [Prefab("Prefabs/Sounds/AnubisSoundPacket")]
        private static GameObject BoardAnubisSounds()
        {
            return BoardBossSounds<AnubisSoundPacketComponent>("AnubisSoundPacket");
        }

        private static GameObject BoardBossSounds<T>(string name) where T : BossSoundPacketComponent
        {
            GameObject root = Obj(name, null, typeof(T));
            root.GetComponent<T>().soundAttackAnimation = new List<AudioClip> { (AudioClip)Resources.Load("Sounds/" + name + "Attack", typeof(AudioClip)) };
            return root;
        }

        /// <summary>The freeze tower; its first child holds the animator that plays the freeze.</summary>
        [Prefab("Prefabs/FreezeTower")]
        private static GameObject BoardFreezeTower()
        {
            GameObject root = Obj("FreezeTower", null, typeof(FreezeTowerComponent));
            Obj("TowerAnimation", root, typeof(Animator));
            Serialized.LeaveEmpty(root.GetComponent<FreezeTowerComponent>(), "towerCell");
            return root;
        }

        /// <summary>
        /// The fireball and the lightning fly to their cell; their explosion clip calls the peak
        /// (a blocked cell opens) and the end (the spell is over).
        /// </summary>
        [Prefab("Prefabs/Comet", "Prefabs/Lightning")]
        private static GameObject BoardSpell()
        {
            GameObject root = Obj("Spell", null, typeof(Animator), typeof(Comet));
            Set(root.GetComponent<Comet>(), "_speed", 3f);
            Animator animator = root.GetComponent<Animator>();
            animator.AddEvent("isPlayExplode", 0.3f, "OnMaxPeakAnimation");
            animator.AddEvent("isPlayExplode", 0.6f, "OnFinishAnimation");
            return root;
        }

        [Prefab("Prefabs/Teleport")]
        private static GameObject BoardTeleport()
        {
            return Obj("Teleport", null, typeof(AudioSource), typeof(SelfDestroy));
        }

        [Prefab("Prefabs/MagicAppliedAnimation")]
        private static GameObject BoardMagicApplied()
        {
            return Obj("MagicAppliedAnimation", null, typeof(SelfDestroy));
        }

        [Prefab("Prefabs/CoinsPrefab")]
        private static GameObject BoardCoins()
        {
            return Obj("Coins", null, typeof(CoinsComponent));
        }

        /// <summary>
        /// The star a starred unit or cell carries: without children of its own, as the carrier
        /// moves its star sprite in as child 0.
        /// </summary>
        [Prefab("Prefabs/StarOnUnit")]
        private static GameObject BoardStar()
        {
            GameObject root = Obj("StarOnUnit", null, typeof(Star));
            Star star = root.GetComponent<Star>();
            Set(star, "_fight3Prefab", Obj("StarFlash", null, typeof(SelfDestroy)));
            Serialized.LeaveEmpty(star, "starGrid", "sprite");
            return root;
        }

        /// <summary>
        /// The end-of-match window; its direct children stand in the order of DialogResultMatch's
        /// element indexes (1 menu, 2 stars, 3 subtitle, 4 score, 6 coins, 7 title, 8 next, 9 replay,
        /// 10 bonus, 13 thanks).
        /// </summary>
        [Prefab("Prefabs/DialogResultMatch")]
        private static GameObject BoardDialogResultMatch()
        {
            GameObject root = Obj("DialogResultMatch", null, typeof(AudioSource), typeof(DialogResultMatch));
            DialogResultMatch dialog = root.GetComponent<DialogResultMatch>();
            GameObject avatars = Obj("RaceAvatars", root, typeof(GameRaceIndicator));
            Set(avatars.GetComponent<GameRaceIndicator>(), "AvatarList", new List<GameObject>
            {
                BoardHidden(Obj("IronAvatar", avatars, typeof(UISprite))),
                BoardHidden(Obj("PapirusAvatar", avatars, typeof(UISprite)))
            });
            Set(dialog, "raceAvatarWraper", avatars.GetComponent<GameRaceIndicator>());
            Set(dialog, "menuButton", BoardResultButton("MenuButton", root, "OnClickMenuButton"));
            GameObject stars = Obj("Stars", root, typeof(WinGameStarIndicator));
            List<GameObject> effects = new List<GameObject>();
            List<UISprite> sprites = new List<UISprite>();
            for (int i = 1; i <= StarGrid.MAX_STARS_COUNT; i++)
            {
                sprites.Add(BoardSprite("Star" + i, stars));
                effects.Add(BoardHidden(Obj("StarEffect" + i, stars)));
            }
            WinGameStarIndicator starIndicator = stars.GetComponent<WinGameStarIndicator>();
            Set(starIndicator, "StarSpriteList", sprites);
            Set(starIndicator, "StarEffectList", effects);
            Set(starIndicator, "_activeStarSpriteName", "star_active");
            Set(starIndicator, "_timeBetwenEffects", 0.5f);
            Set(dialog, "starWraper", starIndicator);
            Set(dialog, "subTitleLabel", BoardLabel("SubTitle", root));
            GameObject scores = Obj("Scores", root, typeof(ScoresIndicator));
            scores.GetComponent<ScoresIndicator>().scoresLabel = BoardLabel("ScoresLabel", scores);
            Set(dialog, "scoresIndicator", scores.GetComponent<ScoresIndicator>());
            Set(dialog, "_fullscreenBackground", BoardSprite("Background", root));
            Set(dialog, "coinsLabel", BoardLabel("Coins", root));
            Set(dialog, "titleLabel", BoardLabel("Title", root));
            Set(dialog, "nextButton", BoardResultButton("NextButton", root, "OnClickNextButton"));
            Set(dialog, "replayButton", BoardResultButton("ReplayButton", root, "OnClickReplayButton"));
            // Hidden until the code shows it: only when coins were earned.
            UIButtonSound bonus = BoardResultButton("BonusButton", root, "OnClickBonusButton");
            BoardHidden(bonus.gameObject);
            Set(dialog, "bonusButton", bonus);
            Set(dialog, "dialogText", BoardLabel("Text", root));
            Obj("Frame", root, typeof(UISprite));
            Set(dialog, "thanksLabel", BoardLabel("Thanks", root));
            AudioClip[] clips = new AudioClip[4];
            string[] clipNames = { "PapirusWin", "IronWin", "PapirusLose", "IronLose" };
            for (int i = 0; i < clips.Length; i++)
            {
                clips[i] = (AudioClip)Resources.Load("Sounds/" + clipNames[i], typeof(AudioClip));
            }
            Set(dialog, "_winLoseClip", clips);
            return root;
        }

        /// <summary>A button of the result window: its sprite, then its label (child 1); a tap sends HANDLER to the window.</summary>
        private static UIButtonSound BoardResultButton(string name, GameObject window, string handler)
        {
            GameObject button = Obj(name, window, typeof(UIButtonSound), typeof(UIButtonMessage));
            BoardSprite("Background", button);
            BoardLabel(name + "Label", button);
            UIButtonMessage message = button.GetComponent<UIButtonMessage>();
            message.target = window;
            message.functionName = handler;
            return button.GetComponent<UIButtonSound>();
        }

        /// <summary>
        /// A page of the chapter map (both maps' pages, referenced by the chapter scene): 35 level
        /// points LevelPoint1..LevelPoint35 in order, each a "LevelPointButton" button with its number,
        /// its locked and unlocked looks and three stars.
        /// </summary>
        [Prefab("Prefabs/IronButtonsChunk", "Prefabs/PapirusButtonsChunk")]
        private static GameObject BoardButtonsChunk()
        {
            GameObject root = Obj("ButtonsChunk", null, typeof(ChapterButtonsChunk));
            for (int i = 1; i <= 35; i++)
            {
                GameObject point = Obj("LevelPoint" + i, root, typeof(LevelPointButton));
                LevelPointButton button = point.GetComponent<LevelPointButton>();
                button.buttonName = "LevelPointButton";
                Set(button, "_unlockedLevelButton", Obj("Unlocked", point, typeof(UISprite)));
                Set(button, "_lockedLevelButton", Obj("Locked", point, typeof(UISprite)));
                GameObject starsPanel = Obj("Stars", point);
                Set(button, "_starsPanel", starsPanel);
                Set(button, "_stars", new List<UISprite> { BoardSprite("Star1", starsPanel), BoardSprite("Star2", starsPanel), BoardSprite("Star3", starsPanel) });
                Set(button, "_activeStarName", "star_active");
                Set(button, "_inactiveStarName", "star_inactive");
                Set(button, "_label", BoardLabel("Number", point));
            }
            return root;
        }

        /// <summary>The friends badge the chapter map puts on a level point when friends' progress is shown.</summary>
        [Prefab("Statistic")]
        private static GameObject BoardChapterStatistic()
        {
            return Obj("Statistic", null, typeof(ChapterStatisticItemComponent));
        }

        [Prefab("AvatarsGrid")]
        private static GameObject BoardAvatarsGrid()
        {
            return Obj("AvatarsGrid", null, typeof(UIGrid));
        }

        [Prefab("ChapterAvatar")]
        private static GameObject BoardChapterAvatar()
        {
            GameObject root = Obj("ChapterAvatar", null);
            Obj("Avatar", root, typeof(UITexture));
            Obj("Border", root, typeof(UISprite));
            return root;
        }

        private static UISprite BoardSprite(string name, GameObject parent)
        {
            return Obj(name, parent, typeof(UISprite)).GetComponent<UISprite>();
        }

        private static UILabel BoardLabel(string name, GameObject parent, string text = "")
        {
            UILabel label = Obj(name, parent, typeof(UILabel)).GetComponent<UILabel>();
            label.text = text;
            return label;
        }

        private static GameObject BoardHidden(GameObject o)
        {
            o.SetActive(false);
            return o;
        }
    }
}
