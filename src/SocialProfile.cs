/*
 * Builds a profile record from the social component's current user name, avatar link and user id,
 * and saves it through a Profile made for the given User. Update stores the caller's callback and
 * then runs _SaveProfile. That method fills a dictionary and hands it to Profile.Set, whose
 * completion calls _OnSet, which runs the stored callback.
 */
using Norveren.Cloud.User;
using Norveren.Social;
using Game;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

/// <summary>
/// Класс профиля игрока.
/// </summary>
public class SocialProfile {

	private const string DEFAULT_USER_NAME = "Anonim";
	private const string DEFAULT_USER_SURNAME = "Player";
    private Norveren.Cloud.User.Profile _profile;
	private User _user;
	private Action _OnUpdate;

	/// <summary>
	/// Обновить данные профиля.
	/// </summary>
	public void Update (Action OnUpdate) {
		_OnUpdate = OnUpdate;
		_SaveProfile(_user);
	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	/// <param name="user">Юзер.</param>
	public SocialProfile(User user) {
		_user = user;
	    if (_user == null) {
	        // A null user is rejected here, so _user is never null after construction.
	        throw new Exception("SocialProfile::[USER NULL]");
	    }

		_profile = new Profile(_user);
	}

	/// <summary>
	/// Сохранить профиль.
	/// </summary>
	/// <param name="gameuser">Текущий игрок.</param>
	private void _SaveProfile (User gameuser) {
		UnityEngine.Debug.Log("SocialProfile::_SaveProfile");
		IDictionary<string, object> _data = new Dictionary<string, object>();
		SocialComponent social = World.GetSocialComponentInstance();

		string rawUserName = social.UserName;
		string userName = DEFAULT_USER_NAME;
		string userSurname = DEFAULT_USER_SURNAME;
		if (_IsEmptyUserName(rawUserName)) {
			// An empty name is replaced by "Anonim Player", which later splits into both defaults.
			rawUserName = userName + " " + userSurname;
		}

		Regex regex = new Regex(@"\s+");
		// Runs of whitespace collapse to one space, so "Ann   Lee Roe" splits into ["Ann", "Lee",
		// "Roe"]. Only the first two parts are used.
		rawUserName = regex.Replace(rawUserName, " ");
		string[] nameSurname = rawUserName.Split(new char[] {' '});
		string avatarLink = social.UserAvatarLink;

		if (_HasName(nameSurname)) {
			userName = Uri.EscapeDataString(nameSurname[0]);
		}

		// A one-word name such as "Ann" keeps the default surname "Player".
		if (_HasSurname(nameSurname)) {
			userSurname = Uri.EscapeDataString(nameSurname[1]);
		}

		UnityEngine.Debug.Log("SocialProfile::_SaveProfile [NAME]= " + userName + " [SURNAME]= " + userSurname);
		_data.Add("first_name", userName);
		_data.Add("last_name", userSurname);
		_data.Add("name", userName + " " + userSurname);
		_data.Add("avatar", avatarLink);
		_data.Add("avatar_hash", string.Empty);

		string code = Uri.EscapeDataString(social.UserId);
		_data.Add("code", code);

		_profile.Set(_data, _OnSet);
	}

	private void _OnSet (object obj) {
		UnityEngine.Debug.Log("Profile Name " + _profile.GetFirstName());
		// Runs the callback stored by Update, only after Profile.Set has reported back.
		_OnUpdate();
	}

	private bool _IsEmptyUserName(string userName) {
		return userName == string.Empty;
	}

	private bool _HasName(string[] dataNameSurname) {
		return dataNameSurname.Count() >= 1;
	}

	private bool _HasSurname(string[] dataNameSurname) {
		return dataNameSurname.Count() > 1;
	}

}
