/*
 * Spawns toast prefabs loaded from Resources by type name, parents them to the UI camera, sizes
 * their background to the label text, and slides them with iTween between a hidden point above the
 * screen and an open viewport position. ShowNotification queues toasts. Each new toast waits out
 * the remaining lifeTime of the last one created, then uses Tantrum.Timer to schedule its own
 * show, hide and destroy. The static _instance tracks the latest toast and is cleared when that
 * toast is destroyed.
 */
using UnityEngine;

using Norveren;

public class ToastNotification : SceneComponent
{
	public const float POSITION_X_TOAST = 0.5f;
	/// <summary>
	/// A viewport y above 1 lies past the top edge, so toasts start off screen.
	/// </summary>
	public const float POSITION_Y_HIDDEN_TOAST = 1.3f;
	public const float POSITION_Z_TOAST = -0.11f;
	public const float TOAST_POSITION_Y_TOP_ONE = 0.86f;
	public const float TOAST_POSITION_Y_TOP = 0.78f;
	public const float TOAST_POSITION_Y_CENTER = 0.50f;
	public const float TOAST_POSITION_Y_BOTTOM = 0.2f;
	public const float DEFAULT_DELAY_SHOW_NOTIFICATION = 5.0f;

	public enum ScreenPosition{
		TOP = 0,
		TOP1 = 1,
		CENTER = 2,
		BOTTOM = 3
	};

	/// <summary>
	/// The latest toast. ShowNotification reads its lifeTime to queue the next one.
	/// </summary>
	public static ToastNotification _instance;

	[SerializeField]
	private UIPanel _panel;
	[SerializeField]
	private UILabel _label;
	[SerializeField]
	private UISprite _background;

	[SerializeField]
	private Vector2 _margin;
	[SerializeField]
	private float _notificationsGap;

	[SerializeField]
	private float showHideSpeed = 1.0f;
	[SerializeField]
	private float _stabilizationTime = 0.5f;
	[SerializeField]
	private iTween.EaseType easeType = iTween.EaseType.spring; 
	
	[SerializeField]
	private AnimationCurve _showCurve;
	[SerializeField]
	private AnimationCurve _hideCurve;
	[SerializeField]
	private Vector3 _closedPositionPoint;
	[SerializeField]
	private Vector3 _openedPositionPoint;
	
	/// <summary>
	/// Viewport offset added to x when hidden and to x and y when open. Only Create sets it.
	/// </summary>
	private Vector2 _relativeOffset;
	
	/// <summary>
	/// Seconds until this toast is destroyed. Update counts it down and never lets it go below
	/// zero.
	/// </summary>
	public  float lifeTime;
	
	/// <summary>
	/// Read once when the class loads; Create replaces it, and it is read again when missing or destroyed.
	/// </summary>
	private static Camera _camera = UICamera.mainCamera;
	
	private void Update(){
		if(lifeTime > 0.0f){
			lifeTime -= Time.deltaTime;
		}else if(lifeTime < 0.0f){
			lifeTime = 0.0f;
		}
	}
	
	
	/// <summary>
	/// Creates a hidden toast with placeholder text when none exists. Unlike ShowNotification, it
	/// schedules no show or destroy.
	/// </summary>
	public static ToastNotification GetInstance()
	{
		if(_instance == null)
		{
			if (_camera == null)
				_camera = UICamera.mainCamera;
			ToastNotification newToastMessage = CreateInstance<ToastNotification>();
			
			newToastMessage.gameObject.name = "ToastMessage";
			Vector3 viewPortPoint1 = new Vector3(POSITION_X_TOAST, POSITION_Y_HIDDEN_TOAST, POSITION_Z_TOAST);
			Vector3 toastCenterPosition = _camera.ViewportToWorldPoint(viewPortPoint1);
			newToastMessage.transform.position = toastCenterPosition;
			newToastMessage.SetText(" ");
			_instance = newToastMessage;
			return _instance;
		}
		return _instance;
	}

	public static ToastNotification Create(string text, Vector2 relativeOffset, Camera camera = null)
	{
		if (camera!= null){
			_camera = camera;
		}else{
			_camera = UICamera.mainCamera;
		}

		ToastNotification newToastMessage = CreateInstance<ToastNotification>();
		newToastMessage.gameObject.name = "ToastMessage";
		newToastMessage.gameObject.layer = 11;
		Vector3 viewPortPoint1 = new Vector3(POSITION_X_TOAST + relativeOffset.x, POSITION_Y_HIDDEN_TOAST, POSITION_Z_TOAST);
		Vector3 toastCenterPosition = _camera.ViewportToWorldPoint(viewPortPoint1);
		newToastMessage._relativeOffset = relativeOffset;
		newToastMessage.transform.position = toastCenterPosition;
		newToastMessage.SetText(text);
		return newToastMessage;

	}
	
	public static void ShowNotification(string text, float delay = DEFAULT_DELAY_SHOW_NOTIFICATION)
	{
		if (_camera == null)
			_camera = UICamera.mainCamera;
		// CreateInstance puts it at local zero under the camera, and the next lines move it to the
		// hidden world point.
		ToastNotification newToastMessage = CreateInstance<ToastNotification>();
		newToastMessage.gameObject.name = "ToastMessage";
		Vector3 viewPortPoint1 = new Vector3(POSITION_X_TOAST, POSITION_Y_HIDDEN_TOAST, POSITION_Z_TOAST);
		Vector3 toastCenterPosition = _camera.ViewportToWorldPoint(viewPortPoint1);
		newToastMessage.transform.position = toastCenterPosition;
		newToastMessage.SetText(text);
		
		// Example: if the previous toast has 3 s left and delay is 5, this toast opens after 3 s
		// and is destroyed after 8 s.
		float tmpShowDelay = 0.0f;
		float tmpHideDelay = 0.0f;
		
		tmpHideDelay += delay;
		
		
		if(_instance != null)
		{
			tmpShowDelay += _instance.lifeTime;
			tmpHideDelay += _instance.lifeTime;
			
		}
		
		// The total is stored so that a toast created after this one waits for it in turn.
		newToastMessage.lifeTime = tmpHideDelay;
		newToastMessage.SelfDestroyDelayed(tmpHideDelay);
		newToastMessage.Show(tmpShowDelay);
		
		// set last created instance
		_instance = newToastMessage;
	}
	
	public void SetText(string text)
	{
		this._label.text = text;
		
		// The background covers the label's scaled size plus the margin, e.g. a 200x30 label with
		// margin (20,10) gives 220x40.
		Vector2 newSize = new Vector2(_label.relativeSize.x * _label.cachedTransform.localScale.x, _label.relativeSize.y * _label.cachedTransform.localScale.y);
		newSize = newSize + _margin;
		
		_background.transform.localScale = newSize;
	}

	public Vector2 GetWidgetSize()
	{
		return new Vector2(_background.relativeSize.x * _background.cachedTransform.localScale.x, _background.relativeSize.y * _background.cachedTransform.localScale.y);
	}
	
	public void SelfDestroyDelayed(float delay)
	{
		// The hide slide starts 1/showHideSpeed seconds before destruction. If delay is shorter
		// than that, the negative timeout means Hide never runs.
		Tantrum.Timer.InvokeTimeout(Hide, delay - 1.0f / showHideSpeed, false);
		
		Tantrum.Timer.InvokeTimeout(SelfDestroy, delay, false);
	}
	
	public void SelfDestroy()
	{
		if(_instance == this)
			_instance = null;
		Destroy (gameObject);
	}
	
	public void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
		
		// The new delegate equals the scheduled one for this object, so only this toast's pending
		// destroy is removed.
		Tantrum.Timer.CancelInvoke(SelfDestroy);
		CancelInvoke("Hide");
	}
	
	public void Show(float delay)
	{
		// The lambda opens at the default TOP position.
		Tantrum.Timer.InvokeTimeout(() => Open(), delay);
		
	}
	
	public void Open(string newText, ScreenPosition screenPosition = ScreenPosition.TOP)
	{
		_instance.SetText(newText);
		Open(screenPosition);
	}
	
	/// <summary>
	/// Any value outside the four positions leaves y at 0, the bottom edge of the viewport.
	/// </summary>
	public void Open(ScreenPosition screenPosition = ScreenPosition.TOP)
	{
		float toastPositionOpenY = 0.0f;
		if (screenPosition == ScreenPosition.TOP1) {
			toastPositionOpenY = TOAST_POSITION_Y_TOP_ONE;
		} else if (screenPosition == ScreenPosition.TOP) {
			toastPositionOpenY = TOAST_POSITION_Y_TOP;
		} else if (screenPosition == ScreenPosition.CENTER) {
			toastPositionOpenY = TOAST_POSITION_Y_CENTER;
		} else if (screenPosition == ScreenPosition.BOTTOM) {
			toastPositionOpenY = TOAST_POSITION_Y_BOTTOM;
		}

		Vector3 viewPortPoint = new Vector3(POSITION_X_TOAST + _relativeOffset.x, toastPositionOpenY + _relativeOffset.y, POSITION_Z_TOAST);
		// The open point is recomputed from the camera on each call, so the serialized value is
		// overwritten.
		_openedPositionPoint = _camera.ViewportToWorldPoint(viewPortPoint);
		
		// The slide lasts _stabilizationTime seconds. showHideSpeed only sets when Hide is
		// scheduled.
		iTween.MoveTo(gameObject, iTween.Hash("position",  _openedPositionPoint, "time", _stabilizationTime, "easetype", easeType));
	}
	
	private bool _IsDestroy()
	{
		// Unity's overloaded equality reports a destroyed component as null, so a Hide delivered
		// after destruction logs a warning and stops.
		return (this == null);
	}
	
	public void Hide()
	{
		if (_IsDestroy())
		{
			Debug.LogWarning("ToastNotification::Hide [Component destroyed but you are try to access it]");
			return;
		}
		
		Vector3 viewPortPoint = new Vector3(POSITION_X_TOAST + _relativeOffset.x, POSITION_Y_HIDDEN_TOAST, POSITION_Z_TOAST);
		_closedPositionPoint = _camera.ViewportToWorldPoint(viewPortPoint);
		
		iTween.MoveTo(gameObject, iTween.Hash("position",  _closedPositionPoint, "time", _stabilizationTime, "easetype", easeType));
	}
	
	public void Hide(float delay)
	{
		Tantrum.Timer.InvokeTimeout(Hide, delay);
	}
	
	/// <summary>
	/// Instantiates the Resources prefab named after T, finds T anywhere in its children and
	/// parents it under UICamera.mainCamera at the given local position. A missing prefab or script
	/// throws an exception that names T.
	/// </summary>
	public static T CreateInstance<T>(Vector3 position, Vector3 scale) where T : SceneComponent
	{
		GameObject resource = null;
		try
		{
			// A missing prefab makes Instantiate fail, and the catch below wraps that failure with
			// T's name.
			GameObject prefab = (GameObject)Resources.Load(typeof(T).Name, typeof(GameObject));
			resource = (GameObject)Object.Instantiate(prefab);
		}
		catch(System.Exception exc)
		{
			string msg = "Cannot find prefab of GUI Element with name : " + typeof(T).Name;
			throw new System.Exception(msg, exc);
		}
		
		T component = (T)resource.GetComponentInChildren(typeof(T));
		
		if(component == null)
		{
			string msg = "Prefab does not have sript : " + typeof(T).Name;
			throw new System.Exception(msg);
		}
		
		// The parent is always UICamera.mainCamera, even when Create was given another camera.
		component.transform.parent = UICamera.mainCamera.transform;
		component.transform.localPosition = position;

		
		return component;
	}
	
	public static T CreateInstance<T>() where T : SceneComponent
	{
		return CreateInstance<T>(Vector3.zero, Vector3.one);
	}
	
	public static T CreateInstance<T>(Vector3 position) where T : SceneComponent
	{
		return ToastNotification.CreateInstance<T>(position, Vector3.one);
	}
}
