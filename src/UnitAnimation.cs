/*
 * Drives a unit's GAF baked movie clip by building clip names from the unit's race, direction,
 * weapon class and visibility, and moving the clip along Z so that moving, attacking or king units
 * draw in front. Initialize must be called first: it stores the state component, the clip and the
 * unit, and hooks the clip's start, stop and goto events. OnStartAnimation and OnStopAnimation
 * read flags that _PlayGafMovieClip and the public Play methods set; they toggle the unit's active
 * state and send a carried star to the panel. Idle clips are gated by a flag that timed Invoke
 * calls turn off and back on.
 */
using System;
using GAF.Core;
using GAFInternal.Core;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitAnimation : MonoBehaviour 
{
    private bool _isPlayAtackAnimation;
    private bool _isPlayGoAnimation;
    /// <summary>
    /// Taken from the Grid singleton when the component is created, before Initialize runs.
    /// </summary>
    private Grid _grid = Grid.GetInstance();
    private UnitStateComponent _unitStateComponent;
    private GameObject _star;
    private bool _isPlayAnimationOnce;
    private bool _isPlayKingAnimation;
    private GAFBakedMovieClip _gafMovieClip;
    private Unit _unit;
    private string _currentAnimationClip;
    private bool _isPlayingIdleAnimationAllowed;
    private string _idleClipName;

    public void Initialize(UnitStateComponent unitStateComponent, GAFBakedMovieClip gafMovieClip, Unit unit)
    {
        this._unitStateComponent = unitStateComponent;
        // Looked up by name once; OnStopAnimation later renames this object, so a new Find with
        // this name would not return it again.
        this._star = GameObject.Find("StarOnUnit");
        this._gafMovieClip = gafMovieClip;
        this._unit = unit;
        this._RegisterListener();
        this._Initialize();
    }

    private void _Initialize()
    {
        _InitializeGafSettings();
        // The world Z is set to -0.2 first and the local Z to -6.1 afterwards, so the local depth
        // is what remains; -6.1 is also the resting depth that _ResetPositionGAFObject restores.
        _SetDefaultPositionGafMovieClip();
        _SetStartLocalPositionGafSprite();
    }

    private void _InitializeGafSettings()
    {
        this._gafMovieClip.settings.targetFPS = 20;
        this._gafMovieClip.settings.hasIndividualMaterial = true;
    }
    private void _SetDefaultPositionGafMovieClip()
    {
        Vector3 paretntPosition = this._gafMovieClip.transform.position;
        Vector3 newPosition = new Vector3(paretntPosition.x, paretntPosition.y, -0.2f);
        this._gafMovieClip.transform.position = newPosition;
    }
    private void _SetStartLocalPositionGafSprite()
    {
        Vector3 currentPosition = this._gafMovieClip.transform.localPosition;
        Vector3 newPosition = new Vector3(currentPosition.x, currentPosition.y, -6.1f);
        this._gafMovieClip.transform.localPosition = newPosition;
    }

    private void _RegisterListener()
    {
        this._gafMovieClip.on_start_play += this.OnStartAnimation;
        this._gafMovieClip.on_stop_play += this.OnStopAnimation;
        // A goto is treated like a start, so jumping to a frame also cancels a pending Z reset and
        // reapplies the depth for the flags that are set.
        this._gafMovieClip.on_goto += this.OnStartAnimation;
    }

    /// <summary>
    /// Runs when any clip stops: it queues the Z reset, and after an attack or move clears the
    /// active state and, if this unit carries a star, sends the star to the panel.
    /// </summary>
    private void OnStopAnimation(GAFInternal.Core.IGAFMovieClip _clip)
    {
        // Even with zero delay the reset is scheduled through Invoke, so a clip that starts before
        // it runs cancels it in OnStartAnimation.
        ResetPositionAboutZ(0.0f);

        if(this._isPlayAtackAnimation || this._isPlayGoAnimation)
        {
            this._unitStateComponent.SetActiveState(false, this._unit);
            if (this._unit.isStarUnit && this._grid.IsExistObject(this._star))
            {
                // The new name keeps GameObject.Find with the original name from returning this
                // star again.
                this._star.name = "StarOnUnit(Clone)";
                this._star.transform.GetChild(0).gameObject.SetActive(true);
                this._star.GetComponent<Star>().FlyToStarsPanel();
            }
        }
        if(this._isPlayAtackAnimation || this._isPlayAnimationOnce || this._isPlayGoAnimation)
        {
            this._isPlayAtackAnimation = false;
            this._isPlayAnimationOnce = false;
            this._isPlayGoAnimation = false;
        }
    }

    protected void ResetPositionAboutZ(float delay)
    {
        Invoke("_ResetPositionGAFObject", delay);
    }

    private void _ResetPositionGAFObject()
    {
        this._SetPositionUnitAboutZ(-6.1f);
    }

    private void OnStartAnimation(GAFInternal.Core.IGAFMovieClip _clip)
    {
        // A pending reset to -6.1 from an earlier stop is cancelled so it cannot pull the new clip
        // back.
        CancelInvoke("_ResetPositionGAFObject");
        // The depth checks run in order and the last matching one wins; for example, with both the
        // attack and king flags set the clip ends at -200. Hole units skip the attack lift.
        if(this._isPlayAtackAnimation && !this._unit.IsHole())
        {
            this._SetPositionUnitAboutZ(-120);
        }

        if(this._isPlayGoAnimation)
        {
            this._SetPositionUnitAboutZ(-60);
        }

        if(this._isPlayAnimationOnce)
        {
            this._SetPositionUnitAboutZ(-40);
        }

        if (this._isPlayKingAnimation)
        {
            this._SetPositionUnitAboutZ(-200);
        }

        if(this._isPlayAtackAnimation || this._isPlayGoAnimation)
        {
            this._unitStateComponent.SetActiveState(true, this._unit);
        }
    }

    private void _SetPositionUnitAboutZ(float positionZ)
    {
        Vector3 localPosition = this._gafMovieClip.transform.localPosition;
        this._gafMovieClip.transform.localPosition = new Vector3(localPosition.x, localPosition.y, positionZ);
    }

    public void RandomIdleAnimation()
    {
        // The next check is scheduled 20 to 25 seconds later on both paths, so a single call
        // starts a loop that repeats itself.
        float timeForPlayAnimation = Random.Range(20F, 25F);

        if (this._gafMovieClip.isPlaying())
        {
            Invoke("RandomIdleAnimation", timeForPlayAnimation);
            return;
        }

        // Only non-allied, visible units are considered here, and PlayIdleAnimation also requires
        // the idle permission flag.
        if(this._IsRandomPlayAnimation() && !this._unit.IsAllied() && this._unit.isVisible)
        {
            this.PlayIdleAnimation();
        }

        Invoke("RandomIdleAnimation", timeForPlayAnimation);
    }

    private bool _IsRandomPlayAnimation()
    {
        float randomNumber = Random.Range(200f, 1000f);

        return randomNumber > 0;
    }

    public void ChangeUnitToNormalHole()
    {
        // Allied units loop the Stand_Hole clip for their own direction; others go through
        // ShowEnemyHole, which always uses the Back hole clip and also blocks idle clips.
        string clip = string.Empty;
        if (this._unit.IsAllied())
        {
            clip = this._unit.unitRace + this._unit.unitDirection + "_Stand_Hole";
            this._currentAnimationClip = clip;
            this._PlayGafMovieClip(this._currentAnimationClip, GAFWrapMode.Loop);
        }
        else
        {
            ShowEnemyHole();
        }
    }
    /// <summary>
    /// Every clip change passes through here. The sequence is set and stopped first, and the attack
    /// or go flag is raised from the clip name before play so that OnStartAnimation sees it. A
    /// nonzero toFrame jumps to that frame and holds instead of playing, so frame 0 cannot be
    /// targeted.
    /// </summary>
    private void _PlayGafMovieClip(string clip, GAFWrapMode mode, uint toFrame = 0)
    {
        this._gafMovieClip.setAnimationWrapMode(mode);
        this._gafMovieClip.setSequence(clip, true);
        this._gafMovieClip.stop();

        if (_IsAttackClip(clip))
        {
            this._isPlayAtackAnimation = true;
        }
        else if (_IsGoClip(clip))
        {
            this._isPlayGoAnimation = true;
        }
        
        if (toFrame != 0)
        {
            this._gafMovieClip.gotoAndStop(toFrame);
            return;
        }

        this._gafMovieClip.play();
    }

    private bool _IsGoClip(string clip)
    {
        // Substring match, so any name containing Go, such as a _Go_ class clip, counts as a move.
        return clip.Contains("Go");
    }

    private bool _IsAttackClip(string clip)
    {
        return clip.Contains("Attack");
    }
    
    public void ShowEnemyHole()
    {
        string clip = this._unit.unitRace + "Back_Stand_Hole";
        _currentAnimationClip = clip;
        this._PlayGafMovieClip(this._currentAnimationClip, GAFWrapMode.Loop);
        ForbidPlayingIdleAnimation();
    }

    private void _InitVisibilityString(int visibilityInt)
    {
        // Any value other than 0 or 1 keeps the Front default.
        this._unit.visibilityString = "Front";

        if (visibilityInt == 0)
        {
            this._unit.visibilityString = "Back";
        }
        else if (visibilityInt == 1)
        {
            this._unit.visibilityString = "Front";
        }
    }

    private void _InitClassString()
    {
        // Unrecognised classes fall through to None, the same value AllowPlayingIdleAnimation
        // checks before it re-enables idle clips.
        if (this._unit.IsScissors())
        {
            this._unit.classString = "Scissors";
        }
        else if (this._unit.IsStone())
        {
            this._unit.classString = "Stone";
        }
        else if (this._unit.IsPaper())
        {
            this._unit.classString = "Paper";
        }
        else if (this._unit.IsNone())
        {
            this._unit.classString = "None";
        }
        else
        {
            this._unit.classString = "None";
        }
    }

    /// <summary>
    /// Cancels pending hole and idle timers, blocks idle clips for 3 seconds, and stores the new
    /// class when IsNewClass accepts it. The clip then depends on the kind of unit: kings loop,
    /// holes play once (allied holes also schedule the normal hole), and warriors only load their
    /// Go clip and leave it stopped without playing.
    /// </summary>
    public void ChangeUnitTo(int classInt, int visibilityInt, bool playAnimation, bool moveCloser, bool isNeedPlaySound = true)
    {
        CancelInvoke("ChangeUnitToNormalHole");
        CancelInvoke("AllowPlayingIdleAnimation");
        ForbidPlayingIdleAnimation(3);

        if (this._unit.IsNewClass(classInt))
        {
            this._unit.unitClass = classInt;
        }
        else
        {
            classInt = this._unit.unitClass;
        }

        this._InitClassString();
        this._InitVisibilityString(visibilityInt);
        string clip = this._unit.unitRace + this._unit.unitDirection + "_Go_" + this._unit.classString + this._unit.visibilityString;
        
        if (this._unit.IsKing())
        {
            _InitClipNameForKing(out clip);
            _PlayGafMovieClip(_currentAnimationClip, GAFWrapMode.Loop);
        }
        else if (this._unit.IsHole())
        {
            _InitClipNameForHole(out clip, isNeedPlaySound);
            _PlayGafMovieClip(_currentAnimationClip, GAFWrapMode.Once);
            // This is reset after the hole clip starts, so the Hole value written by
            // _InitClipNameForHole lasts only for this call; None lets AllowPlayingIdleAnimation
            // re-enable idle clips later.
            this._unit.classString = "None";
        }
        else
        {
            _InitClipNameForWarriorUnit(out clip);
            this._gafMovieClip.setAnimationWrapMode(GAFWrapMode.Once);
            this._gafMovieClip.setSequence(_currentAnimationClip, true);
            this._gafMovieClip.stop();
        }
    }

    private void _InitClipNameForWarriorUnit(out string clipName)
    {
        clipName = this._unit.unitRace + this._unit.unitDirection + "_Go_" + this._unit.classString + this._unit.visibilityString;
        _currentAnimationClip = clipName;
    }

    private void _InitClipNameForHole(out string clipName, bool isNeedPlaySound)
    {
        // The name uses the direction before it is overwritten below; an allied unit facing Front
        // plays the Front attack-hole clip now and, 0.75 seconds later, the Back Stand_Hole loop.
        clipName = this._unit.unitRace + this._unit.unitDirection + "_Attack_Hole";
        if (this._unit.IsAllied())
        {
            this._unit.unitDirection = "Back";
            this._unit.classString = "Hole";
            Invoke("ChangeUnitToNormalHole", 0.75f);
        }
        else
        {
            this._unit.unitDirection = "Front";
            this._unit.classString = "Hole";
        }

        if(isNeedPlaySound)
        {
            this._unit.PlayHoleEatSound();
        }

        _currentAnimationClip = clipName;
    }

    private void _InitClipNameForKing(out string clipName)
    {
        // Allied kings use the Back clip and keep idle permission; all others use the Front clip
        // and have idle clips blocked until something allows them again.
        clipName = this._unit.unitRace + "Back_Stand_King";
        if (!this._unit.IsAllied())
        {
            clipName = this._unit.unitRace + "Front_Stand_King";
            ForbidPlayingIdleAnimation();
        }

        _currentAnimationClip = clipName;
    }

    /// <summary>
    /// Idle clips are blocked for 3 seconds; the once flag makes OnStartAnimation lift the clip to
    /// Z -40, and OnStopAnimation clears it.
    /// </summary>
    public void PlayAnimationOnce(uint toFrame = 0, Cell targetCell = null)
    {
        ForbidPlayingIdleAnimation(3);
        if(!this._unit.IsKing())
        {
            this._gafMovieClip.setAnimationWrapMode(GAFWrapMode.Once);
        }
        this._isPlayAnimationOnce = true;

        // Names follow race, direction, _Go_, class and visibility; for direction Back, class
        // Paper and visibility Front this gives the race followed by Back_Go_PaperFront.
        this._currentAnimationClip = this._unit.unitRace + this._unit.unitDirection + "_Go_" + this._unit.classString + this._unit.visibilityString;
        Debug.Log("PlayAnimationOnce " + this._currentAnimationClip);
        this._PlayGafMovieClip(this._currentAnimationClip, GAFWrapMode.Once, toFrame);
    }

    /// <summary>
    /// Schedules the king win clip through Invoke by name after delay seconds.
    /// </summary>
    public void PlayKingAttackAnimation(float delay = 0.2f)
    {
        Invoke("PlayKingAttackAnimation", delay);
    }

    private void PlayKingAttackAnimation()
    {
        // The star sprite is hidden first, and the king flag makes the start handler raise the
        // clip to Z -200.
        this._HideStar();
        this._isPlayingIdleAnimationAllowed = false;
        string clip = this._unit.unitRace + "Front_Win_King";
        this._gafMovieClip.stop();
        this._isPlayKingAnimation = true;
        this._PlayGafMovieClip(clip, GAFWrapMode.Loop);
    }

    private void _HideStar()
    {
        if(this._unit.isStarUnit)
        {
            this._gafMovieClip.transform.FindChild("Sprite").gameObject.SetActive(false);
        }

    }

    public void PlayAttackAnimation()
    {
        this._unit.visibilityString = "Front";
        this.ForbidPlayingIdleAnimation();
        this._InitClassString();
        // The attack clip plays once in the unit's current direction, while _currentAnimationClip
        // is set to the matching Go clip rather than to the attack clip being played.
        string directionOfAttack = this._unit.unitDirection;
        string clip = this._unit.unitRace + directionOfAttack + "_Attack_" + this._unit.classString + this._unit.visibilityString;
        this._currentAnimationClip = this._unit.unitRace + this._unit.unitDirection + "_Go_" + this._unit.classString + this._unit.visibilityString;
        this._gafMovieClip.stop();
        this._isPlayAtackAnimation = true;
        this._gafMovieClip.settings.targetFPS = 20;
        this._PlayGafMovieClip(clip , GAFWrapMode.Once);
    }

    public void PlayIdleAnimation()
    {
        if (_isPlayingIdleAnimationAllowed)
        {
            // The float is truncated, so a draw of 2.7 gives index 2.
            int weaponIndex = (int)Random.Range(0f, 3f);
            this._idleClipName = this._unit.unitRace + "Front_Stand_NoneIdle_" + weaponIndex;
            float delay = 0.0f;
            this.ResetPositionAboutZ(delay);
            this._PlayGafMovieClip(this._idleClipName, GAFWrapMode.Once);
        }
    }

    /// <summary>
    /// Timed block: an allow call is queued, and that call re-enables idle clips only if the class
    /// string is None at that moment.
    /// </summary>
    protected void ForbidPlayingIdleAnimation(float seconds)
    {
        this._isPlayingIdleAnimationAllowed = false;
        Invoke("AllowPlayingIdleAnimation", seconds);
    }

    /// <summary>
    /// Open-ended block: any queued allow is cancelled, so idle clips stay off until
    /// AllowPlayingIdleAnimation is called explicitly.
    /// </summary>
    public void ForbidPlayingIdleAnimation()
    {
        this._isPlayingIdleAnimationAllowed = false;
        CancelInvoke("AllowPlayingIdleAnimation");
    }

    public void AllowPlayingIdleAnimation()
    {
        if(this._unit.classString == "None")
        {
            this._isPlayingIdleAnimationAllowed = true;
        }
    }

    /// <summary>
    /// Arguments held for the delayed ChangeUnitTo; a second delayed call before the first one
    /// fires overwrites them, so both invocations apply the later values.
    /// </summary>
    private int _newClassInt;
    private int _newVisibilityInt;
    private bool _newPlayAnimation;
    private bool _newMoveCloser;

    public void ChangeUnitTo(int classInt, int visibilityInt, bool playAnimation, bool moveCloser, float delay)
    {
        ForbidPlayingIdleAnimation(3);

        _newClassInt = classInt;
        _newVisibilityInt = visibilityInt;
        _newPlayAnimation = playAnimation;
        _newMoveCloser = moveCloser;

        Invoke("DelayedChangeUnitTo", delay);
    }

    protected void DelayedChangeUnitTo()
    {
        ForbidPlayingIdleAnimation(3);
        // Passing true as the last argument selects the immediate bool overload, with sound
        // enabled, rather than the delayed float one.
        ChangeUnitTo(_newClassInt,_newVisibilityInt,_newPlayAnimation,_newMoveCloser, true);
    }

}
