/*
 * Holds the star slots that a Star flies into and the count of stars collected. It saves the count
 * to PlayerPrefs under currentStarsAmount and plays either the pull sound or the three-star sound.
 */
using UnityEngine;
using System.Collections.Generic;
using Norveren.Event;

public class StarGrid : Norveren.SceneComponent
{
    public const string EVENT_ON_ADD_STAR = "on_add_star_to star_grid";

    [SerializeField] protected UIGrid grid;
    [SerializeField] public List<GameObject> starPositions;
    [SerializeField] protected int starsCount = 0;
    [SerializeField] protected Vector3 starsScale;
    public const int MAX_STARS_COUNT = 3;

    [SerializeField] protected AudioClip _pullStarsSound;
    [SerializeField] protected AudioClip _3StarsSound;


    public void IncrementStarsCounter()
    {
        starsCount++;
        PlayerPrefs.SetInt("currentStarsAmount", starsCount);
        // Only incrementing dispatches the add-star event; SetStarCount saves the count without
        // one.
        Dispatch(EVENT_ON_ADD_STAR, new GameEvent(starsCount));
    }

    public void SetStarCount(int count)
    {
        starsCount = count;
        PlayerPrefs.SetInt("currentStarsAmount", starsCount);
    }

    public int GetStarsCount()
    {
        return starsCount;
    }

    public Vector3 GetNexStarPosition()
    {
        // The count must be between 1 and the number of slots, or the list index throws.
        return starPositions[starsCount - 1].transform.position;
    }

    public GameObject GetStarGameObj()
    {
        return starPositions[starsCount - 1];
    }

    public Vector3 GetStarScale()
    {
        // Every star scales toward slot 0's local scale, whichever slot it lands in.
        return starPositions[0].transform.localScale;
    }

    public void PlayThreeStarsSound()
    {
        // Plays only at three or more stars. Together with the pull sound below, a count of
        // exactly three gives the three-star sound alone.
        if (starsCount < MAX_STARS_COUNT) return;
        GetComponent<AudioSource>().volume = SoundManager.GetInstanse().soundsVolume;
        GetComponent<AudioSource>().PlayOneShot(_3StarsSound);
        print("audio.PlayOneShot(_3StarsSound)");
    }

    public void PlayPullStarSound()
    {
        if (starsCount == MAX_STARS_COUNT)
            return;
        GetComponent<AudioSource>().volume = SoundManager.GetInstanse().soundsVolume;
        GetComponent<AudioSource>().PlayOneShot(_pullStarsSound);
    }
}
