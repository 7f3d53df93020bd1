/*
 * Moves a cloud back and forth along x between −|startX| and +|startX| at 0.1 units per second
 * times a speed factor. Accelerate raises that factor for a while.
 */
using UnityEngine;
using Norveren;

public class CloudComponent : SceneComponent {

	private Transform _cloudTransform;
	private MovingDirection movingDirection;
	private float _startX;
	private float _cloudSpeedFactor;

	void Start()
	{
		_cloudSpeedFactor = 1f;
		_cloudTransform = gameObject.transform;
		// The start x always sits on a boundary, so the first frame picks a direction. A start x
		// of 0 makes both checks pass near 0.
		_startX = _cloudTransform.position.x;
	}

	void Update()
	{
		_movingCloud(_doCheckDirectio());
	}

	private MovingDirection _doCheckDirectio()
	{
		if (_isCloudOnLeftSide())
		{
			movingDirection = MovingDirection.toRight;
			return movingDirection;
		}
		else if(_isCloudOnRightSide())
		{
			movingDirection = MovingDirection.toLeft;
			return movingDirection;
		}

		return movingDirection;
	}

	private void _movingCloud(MovingDirection _movingDirection)
	{
		// The enum's values are ±1, so casting to int gives the sign of the step.
		float _movingFactor = (0.1f * Time.deltaTime) * _cloudSpeedFactor * (int)_movingDirection;

		_cloudTransform.position = new Vector3(_cloudTransform.position.x + _movingFactor, _cloudTransform.position.y, _cloudTransform.position.z);
	}

	private bool _isCloudOnLeftSide()
	{
		return _cloudTransform.position.x <= (Mathf.Abs(_startX) * -1f);
	}

	private bool _isCloudOnRightSide()
	{
		return _cloudTransform.position.x >= (Mathf.Abs(_startX));
	}

	private void _changeSpeed()
	{
		_cloudSpeedFactor = _isCloudSpeedFactorEqualNormal() ? 4 : 1;
	}

	private bool _isCloudSpeedFactorEqualNormal()
	{
		return _cloudSpeedFactor.Equals(1f);
	}

	public void Accelerate(float speed, float duration)
	{
		_cloudSpeedFactor = speed;		
		// When the delay ends, the factor returns to 1 whatever speed was set.
		Invoke("ResetSpeed", duration);
	}

	private void ResetSpeed()
	{
		_cloudSpeedFactor = 1f;
	}

	private enum MovingDirection
	{
		toRight = 1,
		toLeft = -1
	}
}
