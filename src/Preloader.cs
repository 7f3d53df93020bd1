/*
 * Shows a loading label with cycling dots over a panel, made once from a Resources prefab and
 * parented to the scene's Anchor object. Start and Activate turn it on and start the dot
 * animation, SetText replaces the message and its scale, and Hide restores the default text, scale
 * and dots before deactivating.
 */
using UnityEngine;
using Norveren;

public class Preloader : NorverenMonoBehaviour {

	[SerializeField]
	private UILabel _preloaderText;

	[SerializeField]
	private UILabel _preloaderDots;

	[SerializeField]
	private GameObject _preloaderPanel;

	[SerializeField]
	private float _textChangeInterval = 0.3f;

	private static Preloader _instance = null;
	private bool _hasToAdvanceEdgeDetectEffect;
	private bool _hasToPlayAnimation;

	private float _lastTextChangeTime;
	private int _defaultSizeText = 34;
	private Color _defaultColor = new Color(248, 128, 33, 255);

	void Start() {

		Activate();

	}

	void Update() {

	}

	void OnGUI () {
		if( _hasToAdvanceEdgeDetectEffect ) {
			_AdvanceEdgeDetectEffect();
		}

		if (_hasToPlayAnimation) {
		
			// OnGUI can run several times a frame, so the time check limits changes to one per
			// interval; the dots cycle one, two, three, none, and any other text restarts at one.
			if( RealTime.time > (_lastTextChangeTime + _textChangeInterval) ) {
			    
				if (_preloaderDots.text == ".") {
					_preloaderDots.text = "..";
				}
				else if (_preloaderDots.text == "..") {
					_preloaderDots.text = "...";
				}
				else if (_preloaderDots.text == "...") {
					_preloaderDots.text = string.Empty;
				}
				else {
					_preloaderDots.text = ".";
				}
			
				_lastTextChangeTime = RealTime.time;
			}
		}
	}

	public void SetText(string text, int size = 34, bool isVisibleDot = true){
		_preloaderText.text = text;
		// The size is applied as the label's x and y scale; the default of 34 matches
		// _defaultSizeText.
		_preloaderText.transform.localScale = new Vector3 (size, size, Vector3.one.z);

		if(isVisibleDot == false){
			_preloaderDots.gameObject.SetActive(false);
		}
	}

	private void _SetDefaultSettings(){
		_preloaderText.text = "Loading";
		_preloaderText.transform.localScale = new Vector3 (_defaultSizeText, _defaultSizeText, Vector3.one.z);
		_preloaderDots.gameObject.SetActive (true);
	}

	public static Preloader GetInstance() {
		// Requires an object named Anchor in the scene when the first instance is made.
		if( _instance == null ) {
			string prefabPath = "Prefabs/Preloader";
			_instance = (Preloader) Instantiate(Resources.Load(prefabPath, typeof(Preloader)));
			GameObject anchor = GameObject.Find("Anchor");
			_instance.transform.parent = anchor.transform;
		}
		
		return _instance;
	}

	public void Activate() {
		gameObject.SetActive( true );
		_preloaderText.gameObject.SetActive(true);

		if (_preloaderPanel != null) {
			_preloaderPanel.SetActive(true);
		}

		_StartCameraEffects();
		_hasToPlayAnimation = true;
	}

	public void Hide() {
		_SetDefaultSettings();
		gameObject.SetActive( false );
	}

	private void _AdvanceEdgeDetectEffect() {
		
		if (Game.World.GetPerformance () == Settings.Performance.LOW)
			return;
	}

	private void _StartCameraEffects() {
		
		if (Game.World.GetPerformance () == Settings.Performance.LOW)
			return;
	}

	private float _GetEffectChangingSpeed(float effectMinValue, float effectMaxValue, float duration) { 
		// Rate over the duration, whatever the order of the bounds: from 0.2 to 1.0 in 2 seconds
		// gives 0.4; a duration of zero or less logs a warning and returns 0.
		float effectChangingRange = Mathf.Abs(effectMaxValue - effectMinValue);
		
		if( duration > 0 ) {
			return effectChangingRange / duration;
		}
		else {
			Debug.LogWarning("Zero division!");
			return 0;
		}
	}

}
