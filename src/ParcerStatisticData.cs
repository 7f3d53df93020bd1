/*
 * Turns raw statistic strings into display text: header names are formatted piece by piece, player
 * names are cut to their first word, and ratings are trimmed.
 */
using System;
using UnityEngine;

public class ParcerStatisticData {

    public ParcerStatisticData(){}

    public string ParceHeaderStatistic(string name){

        WatchingObjectsFilter _watchingObjectsFilter = new WatchingObjectsFilter ();

        if (_IsComplexName (name))
        {
            string[] _neededObjects = name.Split('/');
            // Only the first two '/'-separated parts are kept, so "a/b/c" is shown from a and b
            // only.
            return (_watchingObjectsFilter.FormatNeededObject(_neededObjects[0]) + "/" + _watchingObjectsFilter.FormatNeededObject(_neededObjects[1])); 
        }

        name = _watchingObjectsFilter.FormatNeededObject(name);

        if (name == "Money")
        {
            return (name);
        }

        return (name);
    }

    private bool _IsComplexName(string name)
    {
        return (name.Contains ("/"));
    }

    public string ParcePlayerName(string name){
        // For example, "Red Fox" becomes "Red".
        return name.Split(' ')[0];
    }

    public string ParceRaiting(string raiting){
        if (raiting.Contains ("/"))
        {
            string[] _raiting = raiting.Split ('/');
            return (_raiting[0] + "/" + _raiting[1]);
        }
        // Values with '/' keep their first two parts, so "12/40/x" becomes "12/40". Others lose
        // everything after the first dot, so "12.75" becomes "12".
        return (raiting.Split('.')[0]); 
    }
}
