/*
 * Shows a coin count in a label and animates it from a start value to an end value over a set
 * time. ShowScoresAnimated stores the range and the start time and raises _hasToSetText.
 * FixedUpdate then interpolates on each physics step until the time runs out. After that it writes
 * the end value and stops the audio. OnUpdateMoney reads the current number back from the label
 * text and starts an animation that ends at the event's integer.
 */
using System;
using System.Text.RegularExpressions;
using Norveren;
using UnityEngine;


public class MoneyIndicator : SceneComponent
{
    //--------------------  CONST  --------------------
    private float TIME_TO_SHOW_SCORE_ANIMATION = 3f;
    private string COLOR_FOR_NGUI = "FFA500";


    //--------------------  PUBLIC FIELD  --------------------
    public UILabel scoresLabel;

    //--------------------  PROTECTED FIELD  --------------------
    protected int _currentScore;
    protected bool _hasToSetText;
    protected int _startScore;
    protected int _endScore;
    protected float _startTime;
    protected float _showTime;
    protected AudioSource audioSource;
    private string _coins;

    //--------------------  UNITY  METHODS  --------------------
    void Start()
    {
        try
        {
            // GetComponent gives null when no AudioSource is attached, and the null checks in
            // ShowScoresAnimated and FinishUpdateScoreIndicator cover that case.
            audioSource = gameObject.GetComponent<AudioSource>();
        }
        catch
        {
            Debug.Log("MoneyIndicator::[No AUDIO SOURCE]");
        }
    }


    //--------------------  EVENTS HANDLERS  --------------------

    public void OnUpdateMoney(Norveren.Event.GameEvent evt)
    {
        string pattern = @"\d+$";
        // Takes only the digits at the end of the label, so "Coins: [FFA500]120" yields "120" and
        // the colour tag is skipped. A label that does not end in a digit gives an empty match,
        // and Convert.ToInt32 then throws FormatException.
        string scoreOnLabel = Regex.Match(scoresLabel.text, pattern).ToString();

        var startScore = Convert.ToInt32(scoreOnLabel);
        // The unboxed value is passed as the end score of the animation.
        var addingToScore = (int)evt.Target;

        ShowScoresAnimated(startScore, addingToScore, TIME_TO_SHOW_SCORE_ANIMATION);
    }

    //--------------------  UNITY   METHODS  --------------------
    public virtual void FixedUpdate()
    {
        if (!_hasToSetText)
        {
            return;
        }

        if (IsUpdateScoreIndicator())
        {
            var scoreToShow = RecalculateScoreForAnimation();
            SetScoresLabelText(scoreToShow);
        }
        else
        {
            SetScoresLabelText(_endScore);
            FinishUpdateScoreIndicator();
        }
    }

    //--------------------  COMMON METHODS  --------------------

    protected virtual void SetScoresLabelText(int scoreToShow)
    {
        scoresLabel.text = "Coins: [" + COLOR_FOR_NGUI + "]" + scoreToShow;
    }

    protected int RecalculateScoreForAnimation()
    {
        // This is the elapsed fraction of the animation. With a start at 10s and a show time of
        // 3s, the fraction at 11.5s is 0.5, and Lerp from 100 to 160 gives 130. Lerp clamps the
        // fraction to 0..1.
        var linearFunction = (Time.time - _startTime) / _showTime;

        var score = Mathf.Lerp(_startScore, _endScore, linearFunction);
        // Convert.ToInt32 rounds to the nearest integer, and an exact .5 goes to the even
        // neighbour.
        var oldScore = Convert.ToInt32(score);
        return oldScore;
    }

    protected void FinishUpdateScoreIndicator()
    {
        _hasToSetText = false;
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    protected bool IsUpdateScoreIndicator()
    {
        return Time.time < _startTime + _showTime;
    }

    //EXTERNAL METHODS

    public virtual void SetCount(int currentScores)
    {
        Debug.Log("MoneyIndicator::RefreshTotalGameScore");

        scoresLabel.text = "Coins: [" + COLOR_FOR_NGUI + "]" + currentScores;
    }

    public void ShowScoresAnimated(int startScore, int endScore, float showTime)
    {
        // Equal values make the duration zero, so IsUpdateScoreIndicator is false on the next
        // FixedUpdate. That step writes the end value and stops the audio at once.
        if (startScore == endScore)
        {
            showTime = 0;
        }

        if (audioSource != null)
        {
            audioSource.Play();
        }

        _hasToSetText = true;
        _showTime = showTime;
        _startScore = startScore;
        _endScore = endScore;
        // Time.time is read here, so the animation counts from this call, and a second call
        // restarts it from its own start value.
        _startTime = Time.time;
    }
}
