/*
 * Scrolls a background transform sideways while scrolling is on, moving opposite to the last
 * swipe, and snaps it back to a start x once it strays too far either way.
 * ChangeScrollingDirection sets the direction, and StartScrolling or a timed ScrollForSeconds
 * turns movement on.
 */
using UnityEngine;
using Norveren;

public class BackgroundParallaxComponent : SceneComponent
{
	public float speed;
	public float initialXPosition;
	public float resetDistance;
	
	public Transform target;
	
	private SwipeDirection _currentDirection;
	private bool _isScrollingOn;
	
	private void Update()
	{
		UpdateScroll ();
	}
	
	private void UpdateScroll()
	{
		if (!_isScrollingOn)
			return;
		
		Vector3 direction = Vector3.zero;
		
		// A left swipe moves right and a right swipe moves left. Any other direction leaves the
		// vector zero, so nothing moves but the wrap check still runs.
		if (_currentDirection == SwipeDirection.Left) {
			direction = Vector3.right;
		} else if (_currentDirection == SwipeDirection.Right) {
			direction = Vector3.left;
		}
		
		float velocity = speed * Time.deltaTime;
		target.Translate(direction * velocity, Space.World);
		// The check works on either side of zero: with resetDistance 10, an x of -10.2 gives 0.2,
		// so x snaps back to initialXPosition.
		float distanceFromStart = Mathf.Abs (target.localPosition.x) - resetDistance;
		
		if (distanceFromStart >= 0) {
			target.localPosition = new Vector3(initialXPosition,target.localPosition.y,target.localPosition.z);
		}
	}
	
	public void StartScrolling() {
		_isScrollingOn = true;
	}
	
	public void ScrollForSeconds(float seconds) {
		// Cancelling the pending stop lets a repeated call extend the run. For example, a 2 s call
		// followed by another 2 s call one second later stops at 3 s.
		CancelInvoke("StopScrolling");
		StartScrolling();
		Invoke("StopScrolling", seconds);
	}
	
	private void StopScrolling() {
		_isScrollingOn = false;
	}
	
	public void ChangeScrollingDirection(SwipeDirection newDirection) {
		_currentDirection = newDirection;
	}
}
