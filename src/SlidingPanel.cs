/*
 * Slides an options panel between an opened and a closed transform and keeps its sound and music
 * toggle icons in step with the sound manager's volumes. Opening refreshes the icons first, and
 * each move sets _isPanelOpened as the tween starts, so toggling during a slide reverses it. With
 * no object to move assigned, the open and close calls do nothing and leave the flag unchanged.
 */
using UnityEngine;

public class SlidingPanel : MonoBehaviour {

	[SerializeField]
	private GameObject
		_gameObjectToBeMoved;

	[SerializeField]
	private Transform
		openedPosition;

	[SerializeField]
	private Transform
		closedPosition;

	[SerializeField]
	private bool
		_isPanelOpened;

	[SerializeField]
	protected UIButtonSound
		_soundButtonSound;
	[SerializeField]
	protected UIButtonSound
		_musicButtonSound;
	[SerializeField]
	private string
		_musicButtonOnSpriteName;
	[SerializeField]
	private string
		_musicButtonOffSpriteName;
	[SerializeField]
	private string
		_soundButtonOnSpriteName;
	[SerializeField]
	private string
		_soundButtonOffSpriteName;
	[SerializeField]
	private UISprite
		_soundButtonSprite;
	[SerializeField]
	private UISprite
		_musicButtonSprite;

	private void Start() {
		InitializeSoundPreferences ();
	}

	public void OpenPanelSmoothly() {
		InitializeSoundPreferences ();

		if (_hasGameObjectToBeMovedAssigned () ) {
			iTween.MoveTo(_gameObjectToBeMoved, iTween.Hash (
				"name", "options_slider",
				"position", openedPosition,
				"time", 0.5f,
				"easetype", iTween.EaseType.linear)
			);

			_isPanelOpened = true;
		}
	}

	public void ClosePanelSmoothly() {

		if( _hasGameObjectToBeMovedAssigned () ){
			iTween.MoveTo(_gameObjectToBeMoved, iTween.Hash( 
				"position", closedPosition,
				"time", 0.5f,
				"easetype", iTween.EaseType.linear)
			);

			_isPanelOpened = false;
		}
	}

	public void ClosePanelImmideatly() {
		
		if( _hasGameObjectToBeMovedAssigned() ) {
			_gameObjectToBeMoved.transform.position = closedPosition.position;
			_isPanelOpened = false;
		}
	}

	public void TogglePanelSmoothly() {
		
		if( _isPanelOpened ) {
			ClosePanelSmoothly();
		}
		else {
			OpenPanelSmoothly();
		}
	}

	private bool _hasGameObjectToBeMovedAssigned () {
		return _gameObjectToBeMoved != null;
	}

	public void OnClickOptionsButton() {
		TogglePanelSmoothly();
	}

	private void InitializeSoundPreferences() {

		// Icons change only near the ends: a volume of 0.91 or more shows on, 0.09 or less shows
		// off, and 0.5 leaves the current icon as it is.
		if( SoundManager.GetInstanse().GetMusicVolume() >= 0.91f ){
			SetMusicIconOn();
		}
		else if( SoundManager.GetInstanse().GetMusicVolume() <= 0.09f ){
			SetMusicIconOff();
		}

		if( SoundManager.GetInstanse().GetSoundsVolume() >= 0.91f ){
			SetSoundIconOn();
		}
		else if( SoundManager.GetInstanse().GetSoundsVolume() <= 0.09f ){
			SetSoundIconOff();
		}
		
	}

	public void OnClickSoundButton(){
		// Only an exact volume of 0 counts as off here; the click sound is played before the
		// switch for sounds but after it for music.
		if (SoundManager.GetInstanse().GetSoundsVolume() == 0.0f) {
			SetSoundIconOn();
			_soundButtonSound.OnClick();
			SoundManager.GetInstanse().SwitchSoundsPlaying();
		}
		else{
			SetSoundIconOff();
			SoundManager.GetInstanse().SwitchSoundsPlaying();
		}
	}

	public void OnClickMusicButton(){
		if (SoundManager.GetInstanse().GetMusicVolume() == 0.0f) {
			SoundManager.GetInstanse().SwitchMusicPlaying();
			SetMusicIconOn();
			_musicButtonSound.OnClick();
		} else {
			SoundManager.GetInstanse().SwitchMusicPlaying();
			SetMusicIconOff();
		}
	}

	private void SetMusicIconOn(){
		_musicButtonSprite.spriteName = _musicButtonOnSpriteName;
	}

	private void SetMusicIconOff(){
		_musicButtonSprite.spriteName = _musicButtonOffSpriteName;
	}

	private void SetSoundIconOn(){
		_soundButtonSprite.spriteName = _soundButtonOnSpriteName;
	}

	private void SetSoundIconOff(){
		_soundButtonSprite.spriteName = _soundButtonOffSpriteName;
	}
}
