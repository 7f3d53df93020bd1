/*
 * Enables the avatar whose list index equals the number stored under the playersRace preference;
 * the stored value must parse as an integer within the list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GameRaceIndicator : MonoBehaviour {

	[SerializeField]
	protected List<GameObject>
		AvatarList;
	protected int
		raceNumberString;

	private void Start () {
		raceNumberString = Convert.ToInt32(PlayerPrefs.GetString("playersRace"));
		
		raceNumberString = Convert.ToInt32(PlayerPrefs.GetString("playersRace"));
		AvatarList[raceNumberString].SetActive(true);
		print("playersRace " + raceNumberString);
	}

}
