using UnityEngine;

/// <summary>
/// The "press READY first" hint of a match scene. The object starts hidden; DoNotify shows it for
/// a moment.
/// </summary>
public class NotifyWindow : MonoBehaviour
{
    [SerializeField]
    private float _showTime = 2f;

    public void DoNotify()
    {
        gameObject.SetActive(true);
        // A new notify while the hint is up shows it for the full time again.
        CancelInvoke("_Hide");
        Invoke("_Hide", _showTime);
    }

    private void _Hide()
    {
        gameObject.SetActive(false);
    }
}
