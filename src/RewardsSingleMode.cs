using System.Collections.Generic;

/// <summary>
/// The bonus for winning a campaign level, on top of the coins already paid for each kill. The
/// level data holds no reward of its own: a level with a "boss" entry pays the boss's cost
/// (SinglePlayerController.DEFAULT_BOSS_COST, since the boss is no Unit and its death pays no kill
/// money); other levels pay nothing more.
/// </summary>
public class RewardsSingleMode
{
    private Dictionary<string, object> _levelData;

    public RewardsSingleMode(Dictionary<string, object> levelInfo)
    {
        _levelData = (Dictionary<string, object>)levelInfo["level_data"];
    }

    /// <summary>
    /// Adds the bonus to the stored money and to the money earned in this level.
    /// </summary>
    public void Reward(ref int earnedMoney)
    {
        if (_levelData.ContainsKey("boss") == false)
        {
            return;
        }
        UserStorageComponent.GetInstance().AddMoney(SinglePlayerController.DEFAULT_BOSS_COST);
        earnedMoney += SinglePlayerController.DEFAULT_BOSS_COST;
    }
}
