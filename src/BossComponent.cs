/*
 * Runs a boss unit from turn changes. Each turn plays an idle animation and sound, counts a tick,
 * and on ticks that match the configured periods starts an attack, spawns an item or spawns a
 * barrier. The magic itself is cast only when BossAnimation raises its attack event. Damage lowers
 * lives, refreshes the health bar a second later and broadcasts the remaining fraction of health,
 * which BossSpawnStar listens for. Awake provides the controller and AI that attacks and death
 * handling use later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Norveren.Event;

public class BossComponent : UnitBase {

	public const string EVENT_UPDATE_HEALTH_BAR = "on)update_health_bar_boss";
	private const float DELAY_DESTROY_BOSS = 2f;
	private BossAiMagic _bossAiMagic;
	private BossAnimation _bossAnimation;
    private SinglePlayerController _controller;
	private int _tick;
	private BossSound _bossSound;
	private BossHealthbar _bossHelthBar;
	private GameObject _helthbarObj;
	private UnitStateComponent _unitStateComponent;
	private int _maxLivesValue;
	public const string NAME_GAF_BACKED_OBJECT = "gaf_all_animations";
	public const int DAMAGE_TO_BOSS = 5;
	public  const string EVENT_ON_APPLY_MAGIC = "boss_component_on_apply_magic";
	public  const string EVENT_ON_APPLY_ITEM = "boss_componenton_on_apply_item";
	public  const string EVENT_ON_APPLY_BARRIER = "boss_component_on_apply_barrier";

	private PropertyBoss _propertyBoss =  new PropertyBoss();
	
	/// <summary>
	/// A missing key throws from the dictionary indexer. The periods are counted in turn changes,
	/// and the starting lives become the maximum used for clamping and for health fractions.
	/// </summary>
	public void Initialize(Dictionary<string,object> bossData){

		_propertyBoss.nameBoss = bossData["name"].ToString();
		_propertyBoss.periodApplyMagic= Convert.ToInt32(bossData["magic"]);
		_propertyBoss.periodApplyItem= Convert.ToInt32(bossData["item"]);
		_propertyBoss.periodApplyBarrier= Convert.ToInt32(bossData["barrier"]);
		_propertyBoss.typePrefab= Convert.ToInt32(bossData["typePrefab"]);
		_propertyBoss.lives= Convert.ToInt32(bossData["lives"]);
		_propertyBoss.isUseDoubleMagic = Convert.ToBoolean(bossData["isUseDoubleMagic"]);
		
		_maxLivesValue = _propertyBoss.lives;

		bool onlyBossInstantiate = Convert.ToBoolean(bossData["onlyBossInstantiate"]);
		_unitStateComponent = this.transform.parent.gameObject.GetComponent<UnitStateComponent>();
		_bossAnimation = new BossAnimation (this, _unitStateComponent);
		_bossSound = new BossSound(_propertyBoss.typePrefab);
		_bossAnimation.PlayApearAnimation ();
		_bossSound.PlaySoundAppear ();
		_bossAnimation.AddListener ("boss_animation_on_attack", _OnAttack);
		// Health-threshold stars are set up only when the data sets onlyBossInstantiate.
		if (onlyBossInstantiate) {
			_InitializeBossSpawnStar();	
		}
		_InitializeHealthBar ();
	}
	

	private void _InitializeBossSpawnStar()
	{
		new BossSpawnStar (this);
	}
	private void _InitializeHealthBar() {
		_helthbarObj = this.transform.FindChild ("healthbar").gameObject;
		Material sharedMaterial = _helthbarObj.GetComponent<Renderer>().sharedMaterial;
		_bossHelthBar = new BossHealthbar (sharedMaterial, _propertyBoss.lives);
	}
	
	/// <summary>
	/// Raised by the attack animation. With double magic, the second cast passes the first target
	/// as excluded, which steers it away from that cell.
	/// </summary>
	private void _OnAttack(GameEvent evt) {
		MagicEffect bossMagic = _GetBossTypeMagic ();
		Cell cell = _bossAiMagic.AttackPlayerWithMagic(bossMagic);
		if (_propertyBoss.isUseDoubleMagic) {
            _bossAiMagic.AttackPlayerWithMagic(bossMagic, cell);
        }
        Dispatch(EVENT_ON_APPLY_MAGIC, new GameEvent());
	}

	/// <summary>
	/// Only a single-player scene gets the controller, the AI and the turn listener; in any other
	/// scene the boss never acts on turns.
	/// </summary>
	void Awake() {
		if(_IsGameControllerExist()) {
			_controller = (SinglePlayerController)Norveren.SceneController.GetInstance();
			_bossAiMagic = new BossAiMagic(_controller.GetAiMagicSupport());
			_controller.AddListener("on_change_turn", _OnChangeTurn);	
		}
	}

	private bool _IsGameControllerExist() {
		return Norveren.SceneController.GetInstance() is SinglePlayerController;
	}


	public override bool IsWarrior()
	{
		return true;
	}

	public override bool IsBoss() {
		return true;
	}

	/// <summary>
	/// For example, 20 lives and the default 5 damage leave 15, and the bar later shows 0.75. At
	/// zero or below, the global destroy event is sent, death handling starts and the bar is
	/// hidden, but the delayed update still runs.
	/// </summary>
	public void SetDamage(bool isNeedToEnableDamageAnimationEffect = false, int value = DAMAGE_TO_BOSS){
		_propertyBoss.lives-= value;
		if (!_IsBossAlive ()) {
			Norveren.SceneController.GetInstance ().Dispatch (EVENT_ON_DESTROY_ANY_UNIT,new GameEvent(this));
			_OnDeath ();
			_helthbarObj.SetActive (false);
		} else {
			if (isNeedToEnableDamageAnimationEffect) {
				_bossAnimation.PlayDamageAnimation ();
			}
			_bossSound.PlaySoundDamage ();
		}
		
		// Invoke looks the method up by its name string, so renaming _UpdateHealthBar breaks this
		// update without a compile error.
		Invoke ("_UpdateHealthBar", 1f);
	}

	public void AddHealth() {
		_propertyBoss.lives+= 5;
		// Capped at the starting lives: with 18 of 20, adding 5 gives 20, not 23.
		_propertyBoss.lives = Mathf.Clamp(_propertyBoss.lives, 0,_maxLivesValue);
		Invoke ("_UpdateHealthBar", 1f);
	}

	private void _UpdateHealthBar () {
		_bossHelthBar.UpdateHealth (_propertyBoss.lives);
		// The fraction drops below zero when a hit overshoots; for example, -5 of 20 gives -0.25.
		float percentHealth = (float)_propertyBoss.lives/ (float)_maxLivesValue;
		Dispatch (EVENT_UPDATE_HEALTH_BAR, new GameEvent(percentHealth));
	}

	private void _OnChangeTurn(GameEvent evnt ) {
		_bossAnimation.PlayRandomIdleAnimation ();
		_bossSound.PlaySoundIdle ();
		// Incremented before the checks, so the first turn change is handled as tick 1.
		_tick++;
		_DispetcherActivity();
	}

	private void _DispetcherActivity () {
		if (_IsTimeToApplyMagic ()) {
			_bossAnimation.PlayAttackAnimation ();
			_bossSound.PlaySoundAttack ();
		}

		// Several activities can fire on one tick when each of their periods divides it, for
		// example tick 6 with periods 2 and 3.
		if (_IsTimeToApplyItem ()) {
			_bossAiMagic.SpawnItem();
			_bossSound.PlaySoundSpawnItem ();
			Dispatch (EVENT_ON_APPLY_ITEM, new GameEvent());
		}

		if (_IsTimeToAppyBarrier ()) {
			_bossAiMagic.SpawnBarrier ();
			_bossSound.PlaySoundSpawnBarrier ();
			Dispatch (EVENT_ON_APPLY_BARRIER, new GameEvent());
		}
		
	}

	public void PlayWinAnimation () {
		// The listener is removed first so that this attack animation plays without casting magic
		// on the grid.
		_bossAnimation.RemoveListener ("boss_animation_on_attack", _OnAttack);
		_bossAnimation.PlayAttackAnimation ();
		_bossSound.PlaySoundAttack ();
	}

	private bool _IsTimeToApplyMagic () {
		return _IsTimeToApplyActivityWithPeriod (_propertyBoss.periodApplyMagic);
	}

	private bool _IsTimeToApplyItem () {
		return _IsTimeToApplyActivityWithPeriod (_propertyBoss.periodApplyItem);
	}

	private bool _IsTimeToAppyBarrier () {
		return _IsTimeToApplyActivityWithPeriod (_propertyBoss.periodApplyBarrier);
	}
	/// <summary>
	/// True when the tick is a nonzero multiple of the period; for example, period 3 fires on ticks
	/// 3, 6 and 9.
	/// </summary>
	private bool _IsTimeToApplyActivityWithPeriod (int period) {
		if (_tick == 0) {
			return false;
		}
		return (_tick % period == 0);
	}

	private bool _IsBossAlive() {
		return _propertyBoss.lives > 0;
	}

	/// <summary>
	/// Clears items from every cell and detaches the boss from its cell and from the turn event.
	/// The object is destroyed after DELAY_DESTROY_BOSS seconds so the disappear animation can
	/// play.
	/// </summary>
	private void _OnDeath() {
		Grid.GetInstance().DisableAllItemOnCells();
		_bossAnimation.PlayDisapearAnimation ();
		_bossSound.PlaySoundDisappear ();
		cell.SetBoss(null);
		_controller.RemoveListener("on_change_turn", _OnChangeTurn);
		Destroy(gameObject, DELAY_DESTROY_BOSS);
	}

	public override bool IsMortal()
	{
		return true;
	}

	public override bool _IsMovableInThisTime()
	{
		return false;
	}

	public override bool IsAvaliabeForAttackByOtherUnit ()
	{
		return false;
	}

	public override bool IsMovable()
	{
		return false;
	}

	public GAF.Core.GAFBakedMovieClip GetGafMovieClip() {
		return this.transform.FindChild(NAME_GAF_BACKED_OBJECT).GetComponent<GAF.Core.GAFBakedMovieClip>();
	}

	public SettingsBossAnimationClipsComponent GetSettingsAnimationClipsComponent(){
		return GetComponent<SettingsBossAnimationClipsComponent> ();
	}

	public override bool IsAllied(){
		return false;
	}


	/// <summary>
	/// typePrefab 1 gives Lightning; every other value, including 2 and 3, gives Fireball.
	/// </summary>
	private MagicEffect _GetBossTypeMagic() {
		if (_propertyBoss.typePrefab == 1) {
			return MagicEffect.Lightning;
		} else if (_propertyBoss.typePrefab == 2) {
			return MagicEffect.Fireball;
		} else if (_propertyBoss.typePrefab == 3) {
			return MagicEffect.Fireball;
		} else {
			return MagicEffect.Fireball;
		}
	}
		
	internal class PropertyBoss {
		public int periodApplyMagic;
		public int periodApplyBarrier;
		public int periodApplyItem;
		public int typePrefab;
		public int lives;
		public string nameBoss;
		public bool isUseDoubleMagic;
		
	}
}
