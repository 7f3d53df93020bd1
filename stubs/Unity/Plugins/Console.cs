// Stand-in of the in-game log console overlay (global Console component) that StaticConsole adds; nothing is drawn here.
using UnityEngine;

/// <summary>
/// The on-screen log console. Nothing is drawn in this build; log lines go where Debug.Log sends
/// them.
/// </summary>
public class Console : MonoBehaviour
{
}
