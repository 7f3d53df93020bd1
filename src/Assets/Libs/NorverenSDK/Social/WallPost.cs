/*
 * Holds the settings of one wall post as plain get/set properties with no checks; a caller fills
 * them and passes the object to a social component's PostToWall.
 */
using System.Collections.Generic;

namespace Assets.Libs.NorverenSDK.Social
{
	public class WallPost
	{

		public WallPost ()
		{

		}

		/// <summary>
		/// Backing fields are set only through the properties below; each string and the dictionary
		/// stay null until assigned.
		/// </summary>
		string _toId; private string _link;
		public string ToId { get{ return this._toId; } set{ this._toId = value; } }
		public string Link { get{ return this._link; } set{ this._link = value; } }
		public string LinkName { get{ return this._linkName; } set{ this._linkName = value; } }
		public string LinkCaption { get{ return this._linkCaption; } set{ this._linkCaption = value; } }
		public string LinkDescription { get{ return this._linkDescription; } set{ this._linkDescription = value; } }
		public string Picture { get{ return this._picture; } set{ this._picture = value; } }
		public string MediaSource { get{ return this._mediaSource; } set{ this._mediaSource = value; } }
		public string ActionName { get{ return this._actionName; } set{ this._actionName = value; } }
		public string ActionLink { get{ return this._actionLink; } set{ this._actionLink = value; } }
		public string Reference { get{ return this._reference; } set{ this._reference = value; } }
		/// <summary>
		/// Maps each key to an array of strings; nothing here copies or checks it, so callers share
		/// the same dictionary instance.
		/// </summary>
		public Dictionary<string, string[]> Propeties { get{ return this._propeties; } set{ this._propeties = value; } }

		string _linkName;
		string _linkCaption;
		string _linkDescription;
		string _picture;
		string _mediaSource;
		string _actionName;
		string _actionLink;
		string _reference;
		Dictionary<string, string[]> _propeties;
	}

}
