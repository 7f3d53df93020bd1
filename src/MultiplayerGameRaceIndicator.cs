/*
 * Shows the player's avatar after a win and the opponent's otherwise, indexing AvatarList by each
 * race's integer value.
 */
using UnityEngine;

public class MultiplayerGameRaceIndicator : GameRaceIndicator {

	private void Start () {
		int playerRace = (int)Game.World.GetPlayerRace();
		int opponentRace = (int)Game.World.GetOpponentRace();

		if(_IsWin()) {
			AvatarList[playerRace].SetActive(true);
		}
		else {
			AvatarList[opponentRace].SetActive(true);
		}

	}

	private bool _IsWin() {
		// Reading a win also deletes both result keys, so a second check returns false.
		if(PlayerPrefs.HasKey("PLAYER_WIN")) {
			PlayerPrefs.DeleteKey("PLAYER_WIN");
			PlayerPrefs.DeleteKey("OPPONENT_WIN");
			return true;
		}

		return false;
	}

}
