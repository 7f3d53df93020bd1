/*
 * Fills a popup with every AudioClip under Resources "Music/" and keeps the chosen clip name in
 * _data under "music". Picking an entry also dispatches EVENT_ON_SELECT_MUSIC carrying the clip.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

using Norveren.Event;

public class MusicRedactorComponent : BaseRedactorComponent, IRedactorComponent {
  public const string EVENT_ON_SELECT_MUSIC = "on_select_music";

  private AudioClip[] 	_audioClipsMusic;
  private UIPopupList 	_popListMusic;

	private Dictionary<string, object> _data = new Dictionary<string, object>();

	//-----------------------------------------------------------------------------

	public Dictionary<string, object> GetData() {
		return _data;
	}

	public void Initialize(Dictionary<string, object> levelData) {
		// Clips, popup items and handler are set up only on the first call; later calls only apply
		// the level's music.
		if (_audioClipsMusic == null) {
			_audioClipsMusic = Resources.LoadAll<AudioClip>("Music/");
			_popListMusic = GetComponent<UIPopupList>();
			_popListMusic.onSelectionChange += _OnSelectionChangeMusic;

			foreach (AudioClip audioClip in _audioClipsMusic) {
				_popListMusic.items.Add(audioClip.name);
			}
		}
		string music = levelData["music"].ToString();
		SetMusic(music);

	}

	public void SetMusic(string musicName) {
		_popListMusic.selection = musicName;
		Write(_data, "music", musicName);
	}

  private void _OnSelectionChangeMusic(string item) {
	  Debug.Log("MusicRedactorComponent::_OnSelectionChangeMusic [ITEM]= " + item);
	  Write(_data, "music", item);
		// Find returns null when no loaded clip has that name, and the event then carries null.
		var selectedAudioFile = _audioClipsMusic.ToList().Find(x => x.name == item);
		Dispatch(EVENT_ON_SELECT_MUSIC, new GameEvent(selectedAudioFile));
  }


}
