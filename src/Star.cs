/*
 * A star that, once told to fly, moves each frame toward the next slot of a StarGrid while its
 * sprite spins around it. On arrival it spawns a fight effect, plays the grid's sounds, hides the
 * slot's object and runs a short scale pulse. FlyToStarsPanel starts the flight and needs starGrid
 * set, either serialized or through SetStarGrid; Update drives both the flight and the pulse.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
    [SerializeField] private GameObject _fight3Prefab;
    private Transform _fightWrapper;
    private GameObject _startObj;
    private bool _wasFly;

    [SerializeField] private float _movingSpeed = 0.25f;
    private float _speedScalingStart = 0.02f;
    private float _toMaxScale = 1.3f;
    private float _toMinScale = 0.7f;

    /// <summary>
    /// The pulse steps through toMin, toMax, normal and then none. toMin is the default value, so
    /// the first pulse starts by shrinking.
    /// </summary>
    private enum scalingMode
    {
        toMin,
        toMax,
        normal,
        none
    }

    [SerializeField] protected Vector3 finalPosition;
    [SerializeField] protected Vector3 finalScale;
    [SerializeField] protected bool hasToFly = false;
    protected bool isTimeToScaleStar;
    private scalingMode currentScaleMode;

    public UISprite sprite;
    [SerializeField] protected float rotationSpeed = 1000;
    [SerializeField] protected StarGrid starGrid;

    protected void Start()
    {
        // Fight effects spawned on arrival are parented under this scene object, which must exist
        // when the star starts.
        _fightWrapper = GameObject.Find("FightAnimationWrapper").GetComponent<Transform>();

    }

    void Update()
    {
        _MoveToStarGrid();
        ScaleStar();
    }

    /// <summary>
    /// Each frame changes the sprite scale by 0.02 on every axis, not scaled by time. From 1.0 it
    /// shrinks to 0.7 (about 15 frames), grows to 1.3, shrinks back to 1 and is then snapped to
    /// exactly 1. The checks are not else-linked, so when one phase ends the next one can step in
    /// the same frame.
    /// </summary>
    protected void ScaleStar()
    {

        if (isTimeToScaleStar)
        {
            if (currentScaleMode.Equals(scalingMode.toMin))
            {
                if (sprite.transform.localScale.x > _toMinScale)
                    sprite.transform.localScale = new Vector3(sprite.transform.localScale.x - _speedScalingStart,
                                                              sprite.transform.localScale.y - _speedScalingStart,
                                                              sprite.transform.localScale.z - _speedScalingStart);
                else
                {
                    currentScaleMode = scalingMode.toMax;
                }

            }
            if (currentScaleMode.Equals(scalingMode.toMax))
            {
                if (sprite.transform.localScale.x < _toMaxScale)
                    sprite.transform.localScale = new Vector3(sprite.transform.localScale.x + _speedScalingStart,
                                                              sprite.transform.localScale.y + _speedScalingStart,
                                                              sprite.transform.localScale.z + _speedScalingStart);
                else
                {
                    currentScaleMode = scalingMode.normal;
                }
            }
            if (currentScaleMode.Equals(scalingMode.normal))
            {
                if (sprite.transform.localScale.x > 1f)
                    sprite.transform.localScale = new Vector3(sprite.transform.localScale.x - _speedScalingStart,
                                                              sprite.transform.localScale.y - _speedScalingStart,
                                                              sprite.transform.localScale.z - _speedScalingStart);
                else
                {
                    currentScaleMode = scalingMode.none;
                    isTimeToScaleStar = false;
                    sprite.transform.localScale = new Vector3(1f,1f,1f);
                }

            }

        }
    }

    /// <summary>
    /// Moves the star at _movingSpeed units per second and its scale toward the grid's slot scale.
    /// Once the position equals finalPosition the outer test fails, so the arrival block runs only
    /// in the frame the star arrives.
    /// </summary>
    void _MoveToStarGrid()
    {
        if ((hasToFly)&&(transform.position != finalPosition))
        {
            transform.position = Vector3.MoveTowards(transform.position, finalPosition, _movingSpeed * Time.deltaTime);
            transform.localScale = Vector3.MoveTowards(transform.localScale, starGrid.GetStarScale(), 6 * Time.deltaTime);

            if (transform.position == finalPosition)
            {
                // With the star already at finalPosition, this puts the sprite exactly there, so
                // the arrival check below passes in this same frame.
                sprite.transform.position = Vector3.MoveTowards(transform.position, finalPosition, 0.001f * Time.deltaTime);

            }
            else
            {
                sprite.transform.RotateAround(transform.position, new Vector3(0f, 0f, 1f), rotationSpeed * Time.deltaTime);
            }

            if (sprite.transform.position == finalPosition)
            {
                sprite.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                GameObject fightAnim = Instantiate(_fight3Prefab, 
                                 sprite.transform.position,
                                 Quaternion.Euler(0f, 0f, 0f)) as GameObject;
                fightAnim.transform.parent = _fightWrapper;

                starGrid.PlayThreeStarsSound();
                starGrid.PlayPullStarSound();
                // Hides the grid slot object picked in FlyToStarsPanel.
                _startObj.SetActive(false);
                isTimeToScaleStar = true;
            }
        }

    }

    public void HideForSeconds(float seconds)
    {
        // Show is invoked by name after the delay and turns the sprite back on.
        sprite.enabled = false;
        Invoke("Show", seconds);
    }

    private void Show()
    {
        sprite.enabled = true;
    }

    public void FlyToStarsPanel()
    {
        // _wasFly makes repeated calls do nothing, so one star never counts twice.
        if (!_wasFly)
        {
            _wasFly = true;
            // The counter goes up before the slot lookup because the grid indexes slots by count
            // minus one: the first star raises it to 1 and takes slot 0.
            starGrid.IncrementStarsCounter();
            hasToFly = true;
            transform.position = new Vector3(transform.position.x, transform.position.y, starGrid.transform.position.z);
            finalPosition = starGrid.GetNexStarPosition();
            _startObj = starGrid.GetStarGameObj();
        }


    }

    public void FlyToPosition(Vector3 targetPosition)
    {
    }

    protected void DestroyYourself()
    {
        Destroy(gameObject);
    }

    public void SetStarGrid(StarGrid newStarGrid)
    {
        starGrid = newStarGrid;
    }
}
