using Norveren;
using Norveren.Event;
using UnityEngine;

/// <summary>
/// Sits on a one-off animation (teleport, applied magic): after its lifetime it tells its
/// listeners, with itself as the event target, and then destroys its object.
/// </summary>
public class SelfDestroy : NorverenMonoBehaviour
{
    public const string EVENT_ON_SELF_DESTROY = "on_self_destroy";

    [SerializeField]
    private float _lifeTime = 1f;

    private void Start()
    {
        Invoke("_DestroyYourself", _lifeTime);
    }

    private void _DestroyYourself()
    {
        Dispatch(EVENT_ON_SELF_DESTROY, new GameEvent(this));
        Destroy(gameObject);
    }
}
