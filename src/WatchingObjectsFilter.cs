/*
 * Maps a watched statistic key to its display caption, returning an empty string for any key
 * outside the fixed list, so callers can skip it.
 */
using System.Collections.Generic;

public class WatchingObjectsFilter
{
    // Список необходимых объектов для формирования статистики
    private List<string> neededWatchingObjects = new List<string>(new string[] { "money", "win_cnt", "lose_cnt", "win_cnt/lose_cnt" });

    public string FormatNeededObject(string obj)
    {
        // Find gives null on no match, so an unknown key such as "gold" falls through every branch
        // to the empty string.
        string neededObject = neededWatchingObjects.Find(x => { return x.Equals(obj); });
        if (neededObject == "money")
        {
            return "Coins";
        }
        else if (neededObject == "win_cnt")
        {
            return "Win";
        }
        else if (neededObject == "lose_cnt")
        {
            return "Lose";
        }
        else if (neededObject == "win_cnt/lose_cnt")
        {
            return "Win/Lose";
        }
        return string.Empty;
    }
}
