/*
 * Offers every Texture under Resources "BackGroundTextures/" in a popup as the level background,
 * keeping the chosen name in _data under "bg". Choosing an entry dispatches
 * EVENT_ON_SELECT_TEXTURE with the texture itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Norveren.Event;

public class TextureRedactorComponent : BaseRedactorComponent, IRedactorComponent {
	public const string EVENT_ON_SELECT_TEXTURE = "on_selectTexture";

	//-----------------------------------------------------------------------------
  private Texture[] 	_textures;
  private UIPopupList _uiPopupList;

  /// <summary>
  /// Set after the first Initialize, so textures are loaded and the handler is attached only once.
  /// </summary>
  private bool 				_isInit = false;

	//-----------------------------------------------------------------------------
	private Dictionary<string, object> _data = new Dictionary<string, object>();
	//-----------------------------------------------------------------------------

	public Dictionary<string, object> GetData() {
		return _data;
	}

  public void Initialize(Dictionary<string, object> levelData) {
		if (!_isInit) {
			_textures = Resources.LoadAll<Texture>("BackGroundTextures/");
			_uiPopupList = GetComponent<UIPopupList>();
			_uiPopupList.onSelectionChange += _OnSelectionChange;
			foreach (Texture texture in _textures) {
				_uiPopupList.items.Add(texture.name);
			}
			_isInit = true;
		}
		// The "bg" value is cast directly, so it must already be a string.
		string textureName = (string) levelData["bg"];
		_uiPopupList.selection = textureName;
		Write(_data, "bg", textureName);
  }

	public void SetTexture(string nameTexture) {
		_uiPopupList.selection = nameTexture;

		Write(_data, "bg", nameTexture);
	}

  private void _OnSelectionChange(string item) {
    // Matches the popup item to a loaded texture by name.
    var texture = _textures.ToList().Find(x => x.name == item);

	  Write(_data, "bg", texture.name);

    Dispatch(EVENT_ON_SELECT_TEXTURE, new GameEvent(texture));
  }
}
