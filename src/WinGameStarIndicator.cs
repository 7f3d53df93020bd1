/*
 * Lights up the earned stars one at a time. On each Update, once the timer has passed, the next
 * sprite is switched to the active sprite name and its effect object is enabled, until the count
 * read from PlayerPrefs is reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class WinGameStarIndicator : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> StarEffectList = new List<GameObject>();

    [SerializeField]
    private List<UISprite> StarSpriteList = new List<UISprite>();

    [SerializeField]
    private string _activeStarSpriteName;

    private int _starCount;

    private int _counter;

    [SerializeField]
    private float _timeBetwenEffects;

    private float _timer;

    private void Start()
    {
        _starCount = PlayerPrefs.GetInt("currentStarsAmount");
    }

    void Update()
    {
        SetEffects();
    }

    void SetEffects()
    {
        if(_counter > _starCount - 1)
        {
            return;
        }

        // _timer starts at 0, so the first star lights on the first frame and each later one
        // _timeBetwenEffects seconds after the previous; with 3 stars and 0.5 seconds they appear
        // at about 0, 0.5 and 1 second.
        if(Time.time > _timer)
        {
            StarSpriteList[_counter].spriteName = this._activeStarSpriteName;
            StarEffectList[_counter].SetActive(true);
            _counter++;
            SetTimer();
        }
    }

    void SetTimer()
    {
        _timer = Time.time + _timeBetwenEffects;
    }
}
