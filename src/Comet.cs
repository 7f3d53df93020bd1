/*
 * Flies a spawned effect object to a target cell and steps its Animator from the flying state to
 * the explode and lightning states. Shoot stores the cell, computes the landing point and fixes
 * the facing. Each Update moves the object toward that point, and on arrival it switches the
 * animator parameters once. OnMaxPeakAnimation and OnFinishAnimation pass progress to listeners as
 * events, and the finish call also destroys the object.
 */
using Norveren.Event;
using UnityEngine;
using Norveren;

public class Comet : SceneComponent
{
    public const string EVENT_ON_FINISH_ANIMATION = "on_finish_animation";
    public const string EVENT_ON_MAX_PEAK_ANIMATION = "on_max_peak_animation";
    private const string KEY_PLAY_COMET_ANIMATION = "isPlayComet";
    private const string KEY_PLAY_LIGHTNING_ANIMATION = "isPlayLightning";
    private const string KEY_PLAY_COMET_EXPLODE_ANIMATION = "isPlayExplode";

    /// <summary>
    /// Defaults to the origin, so Shoot must run before the first Update or the object heads toward
    /// (0,0,0).
    /// </summary>
    private Vector3 _targetPosistion;
    [SerializeField]
    private float _speed;
    
   
    /// <summary>
    /// Cleared on arrival so the animator parameters are changed only once.
    /// </summary>
    private bool _hasToFly = true;
    private Quaternion targetRotation;
    private Animator _animator;

    private Cell _targetCell;
      void Start()
    {
        _animator = GetComponent<Animator>();
        _animator.SetBool(KEY_PLAY_COMET_ANIMATION, true);
        
    }
    public void OnMaxPeakAnimation()
    {
        Dispatch(EVENT_ON_MAX_PEAK_ANIMATION, new GameEvent(this));
    }

    void Update()
    {
        KeepFlying();
        // Reapplied every frame so the facing fixed by LookAtTarget stays in place.
        transform.rotation = targetRotation;

    }

    private void KeepFlying()
    {
        if (!_hasToFly) {
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, _targetPosistion, _speed * Time.deltaTime);
        if (IsAtTargetPlace()) {
            _animator.SetBool(KEY_PLAY_COMET_ANIMATION, false);
            _animator.SetTrigger(KEY_PLAY_COMET_EXPLODE_ANIMATION);
            _animator.SetBool(KEY_PLAY_LIGHTNING_ANIMATION, true);
            _hasToFly = false;
        }
    }

    public void OnFinishAnimation()
    {
        Dispatch(EVENT_ON_FINISH_ANIMATION, new GameEvent(this));
        SelfDestroy();
    }

    public Cell GetTargetCell()
    {
        return _targetCell;
    }

    public void Shoot(Cell targetCell)
    {
        _targetCell = targetCell;
        // Vector3.back is (0,0,-1), so a cell at (2,3,0) gives a landing point of (2,3,-0.5), half
        // a unit in front of the cell.
        _targetPosistion = targetCell.transform.position + 0.5f * Vector3.back;
        LookAtTarget();
    }

    private bool IsAtTargetPlace()
    {
        return this.transform.position == _targetPosistion;
    }

    private void LookAtTarget()
    {
      
        transform.position = Vector3.MoveTowards(transform.position, _targetPosistion, _speed * Time.deltaTime);
        // Faces from the target toward the current position; zeroing x and y keeps only the z and
        // w parts of the quaternion.
        var rotation = Quaternion.LookRotation(transform.position - _targetPosistion, -Vector3.forward);
        rotation.x = 0;
        rotation.y = 0;
        transform.rotation = rotation;
        targetRotation = rotation;
    }

    private void SelfDestroy() {
        Destroy(this.transform.gameObject);
    }
}
