using UnityEngine;
using System.IO;
using Norveren.Event;

/// <summary>
/// Test-play of an edited level: exit and the exit dialog return to the Redactor scene, replay
/// reloads the current scene, and win or defeat do nothing.
/// </summary>
public class PlayerRedactorController : SinglePlayerController {

    protected override void OnInit()
    {
        base.OnInit();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

	public override void OnClickExit( GameEvent evt )
	{
		_LoadRedactor();
		
	}

	public override void OnClickReplay( GameEvent evt )
	{
		_ReloadScene();
    }

	private void _ReloadScene()
	{
		Application.LoadLevel(Application.loadedLevel);
    }

	private void _LoadRedactor()
	{
		LoadScene("Redactor");
    }

	public override void _OnClickButtonYesDialogExit( GameEvent evt )
	{
		_LoadRedactor();
    }

	protected override void HandlePlayersDefeat()
	{
	}
	
	protected override void HandlePlayersWin()
	{
	}

	public override string GetChapterInfoString()
	{
		// The editor's race, mapped through the grid, names the folder of the file the editor wrote;
		// only the first line of its main.txt is returned, and a missing file throws.
		string levelName = PlayerPrefs.GetString("playerRaceRedactor", "0");
		levelName = Grid.GetInstance().GetRaceString(levelName);

		string pathDir = Application.persistentDataPath + "/Levels/" + levelName + "/main.txt"; 
			
		StreamReader reader = new StreamReader(pathDir);
		string result = reader.ReadLine( );
		reader.Close();
		
		return result;
	}
}
