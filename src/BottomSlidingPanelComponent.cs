/*
 * Drives a panel that the user drags along the straight line between a closed point and an opened
 * point. On release it either tweens fully to the other end or springs back. Drag deltas are
 * projected onto that segment, and OnPress decides the outcome from how far the panel moved from
 * its resting end. Open and Close set _isClosed at once and raise the start events. The tween
 * later calls OnPanelOpenedHandler or OnPanelClosedHandler by name to raise the finished events.
 * Subclasses override OnPress and reuse the distance checks and move helpers.
 */
using System;
using System.Collections;
using Norveren;
using Norveren.Event;
using UnityEngine;

public class BottomSlidingPanelComponent : SceneComponent
{
    public delegate void OpenCloseHandler();

    public Transform closedPositionPoint;
    public Transform openedPositionPoint;
    public UIRoot rootObject;
    public GameObject statisticContentPanel;

    public float toggleDistanceToClose = 125.0f;
    public float toggleDistanceToOpen  = 125.0f;

    public float stabilizationTime = 0.5f;
    public iTween.EaseType easeType = iTween.EaseType.spring;

    protected float _maxYcoordinate;
    protected float _minYcoordinate;
    protected bool _isClosed = true;

    public event OpenCloseHandler OnPanelStartClosing;
    public event OpenCloseHandler OnPanelStartOpening;
    public event OpenCloseHandler OnPanelOpened;
    public event OpenCloseHandler OnPanelClosed;

    protected void OnDrag(Vector2 delta)
    {
        // Converts screen pixels to UI root units. For example, an activeHeight of 1280 on a 640
        // px screen gives 2, so a 10 px drag moves 20 units.
        float pixelsToRootUnits = (float)this.rootObject.activeHeight / Screen.height;
        Vector3 draggedPosition = new Vector3(this.transform.localPosition.x + delta.x * pixelsToRootUnits, this.transform.localPosition.y + delta.y * pixelsToRootUnits, this.transform.localPosition.z);
        // Only the part of the drag along the closed–opened line is kept, so sideways finger
        // motion is dropped.
        Vector3 projectedPosition = FindProectionPoint(draggedPosition, closedPositionPoint.transform.localPosition, openedPositionPoint.transform.localPosition);
        projectedPosition.z = this.transform.localPosition.z;
        Vector3 middlePoint = Vector3.Lerp(this.closedPositionPoint.localPosition, this.openedPositionPoint.localPosition, 0.5f);
        float halfLength = Vector3.Distance(this.closedPositionPoint.localPosition, this.openedPositionPoint.localPosition) / 2f;
        // A projected point farther from the midpoint than half the segment lies past either end,
        // so that drag step is ignored and the panel stays within the segment.
        if (Vector3.Distance(projectedPosition, middlePoint) > halfLength)
            return;
        this.transform.localPosition = projectedPosition;
    }

    /// <summary>
    /// Acts only on release. For example, with the closed point at y 0 and the default threshold of
    /// 125, a closed panel released at y 130 opens. One released at y 100 goes back toward the
    /// closed point and its statistic content is hidden.
    /// </summary>
    public virtual void OnPress(bool isDown)
    {
        if (isDown)
            return;
        if (this._isClosed)
        {
            if (_IsNeedToOpenContentPanel())
            {
                this.Open();
                return;
            }
            MovePanelToClosedPosition();
            _SwitchStatisticContentPanel(false);
            return;
        }
        if (_IsNeedToCloseContentPanel())
        {
            this.Close();
            return;
        }
        MovePanelToOpenedPosition();
        _SwitchStatisticContentPanel(true);
    }

    protected bool _IsNeedToOpenContentPanel()
    {
        return Vector3.Distance(this.closedPositionPoint.localPosition, this.transform.localPosition) > this.toggleDistanceToOpen;
    }

    protected bool _IsNeedToCloseContentPanel()
    {
        return Vector3.Distance(this.openedPositionPoint.localPosition, this.transform.localPosition) > this.toggleDistanceToClose;
    }

    public void Open()
    {
        // Registers this panel's OnPress with the back-button handler, so the system back key runs
        // the same release logic.
        _AddCloseHandlerForSystemButtonBack();
        Hashtable hashtable = new Hashtable();
        hashtable.Add("position", this.openedPositionPoint);
        hashtable.Add("time", this.stabilizationTime);
        hashtable.Add("easetype", this.easeType);
        // iTween calls this method by name on the game object when the tween ends, so the string
        // must match the handler's method name.
        hashtable.Add("oncomplete", "OnPanelOpenedHandler");
        iTween.MoveTo(this.gameObject, hashtable);
        // The state flips when the tween starts, not when it ends, so a press during the animation
        // already sees the panel as open.
        this._isClosed = false;
        if (this.OnPanelStartOpening == null)
            return;
        this.OnPanelStartOpening();
    }

    private void _AddCloseHandlerForSystemButtonBack() {
        SystemButtonBack sb = SceneController.GetInstance().GetComponent<SystemButtonBack>();
        if (sb == null) {
            return;
        }
        Action<bool> closeHandlerFinally = new Action<bool>(OnPress);
        sb.SetCloseHandlerActiveWindow(closeHandlerFinally);
    }

    public void Close()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("position", this.closedPositionPoint);
        hashtable.Add("time", this.stabilizationTime);
        hashtable.Add("easetype", this.easeType);
        hashtable.Add("oncomplete", "OnPanelClosedHandler");
        iTween.MoveTo(this.gameObject, hashtable);
        this._isClosed = true;
        if (this.OnPanelStartClosing == null)
            return;
        this.OnPanelStartClosing();
    }
  
    protected void Toggle() {
        if (_isClosed) {
            Open();
        }
        else {
            Close();
        }
    }

    protected void OnPanelOpenedHandler()
    {
        if (this.OnPanelOpened == null)
            return;
        this.OnPanelOpened();
    }

    protected void OnPanelClosedHandler()
    {
        if (this.OnPanelClosed == null)
            return;
        this.OnPanelClosed();
    }

    private void _SwitchStatisticContentPanel (bool state){
        statisticContentPanel.SetActive (state);
    }

    public void MovePanelToOpenedPosition()
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("position", this.openedPositionPoint);
        hashtable.Add("time", this.stabilizationTime);
        hashtable.Add("easetype", iTween.EaseType.spring);
        iTween.MoveTo(this.gameObject, hashtable);
        // After starting the spring tween, Toggle runs Open or Close according to the current
        // _isClosed.
        this.Toggle();
    }

    protected void MovePanelToClosedPosition(){
        Hashtable hashtable = new Hashtable();
        hashtable.Add("position", this.closedPositionPoint);
        hashtable.Add("time", this.stabilizationTime);
        hashtable.Add("easetype", iTween.EaseType.spring);
        iTween.MoveTo(this.gameObject, hashtable);
        this.Toggle();
    }
    
	/// <summary>
	/// Projects a point onto the line through point0 and point1, with t = dot(ab, p − p0) / |ab|².
	/// For example, p0 (0,0,0), p1 (0,100,0) and p (30,40,0) give t 0.4 and the result (0,40,0).
	/// The two points must differ, because |ab|² is the divisor.
	/// </summary>
	protected Vector3 FindProectionPoint(Vector3 pointToProect, Vector3 point0, Vector3 point1)
	{
		Vector3 projection;
		Vector3 abcVector = new Vector3 (point1.x - point0.x, point1.y - point0.y, point1.z - point0.z);
		float t = (- abcVector.x * (point0.x - pointToProect.x) - abcVector.y * (point0.y - pointToProect.y) - abcVector.z * (point0.z - pointToProect.z)) / (abcVector.x * abcVector.x + abcVector.y * abcVector.y + abcVector.z * abcVector.z);
		projection.x = (point1.x - point0.x) * t + point0.x;
		projection.y = (point1.y - point0.y) * t + point0.y;
		projection.z = (point1.z - point0.z) * t + point0.z;
		return projection;
	}
}
