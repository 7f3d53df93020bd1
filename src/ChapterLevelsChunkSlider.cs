/*
 * Keeps a row of position dots in step with the chunk pages. Start builds one clickable position
 * per child of the chunk grid and centers the row. Each frame, Update moves the marker to the
 * position whose index matches the centered chunk, and clicking a position focuses the chunk at
 * the same index. Positions and chunks are matched only by order.
 */
using UnityEngine;

public class ChapterLevelsChunkSlider : MonoBehaviour 
{
	[SerializeField]
	ModifiedCenterOnChild _centerOnChild;
	[SerializeField]
	UIGrid _chunksGrid;
	[SerializeField]
	GameObject centeredObject;
	[SerializeField]
	Transform _sliderDot;
	[SerializeField]
	GameObject _positionPrefab;
	[SerializeField]
	UIGrid _positionsGrid;
	[SerializeField]
	private System.Collections.Generic.List<Transform> _sliderPositions = new System.Collections.Generic.List<Transform>();

	void Update()
	{
		centeredObject = _centerOnChild.centeredObject;
		if(centeredObject == null){
			SetSliderPosition(0);
			return;
		}

		// A centered object that is not a grid child leaves the marker where it was.
		for(int i = 0; i < _chunksGrid.transform.childCount; i ++)
		{
			if(centeredObject.transform.Equals(_chunksGrid.transform.GetChild(i)))
			{
				SetSliderPosition(i);
			}
		}
	}

	void Start()
	{
		var chunksAmount = _chunksGrid.transform.childCount;

		for(int i = 0; i < chunksAmount; i++)
		{
			var position = Instantiate(_positionPrefab) as GameObject;
			_sliderPositions.Add(position.transform);
			position.transform.parent = _positionsGrid.transform;
			var buttonMessageScript = position.GetComponent<UIButtonMessage>();
			buttonMessageScript.functionName = "OnClickSliderButton";
			buttonMessageScript.target = gameObject;
			_positionsGrid.Reposition();
		}
		// Shifts the grid left by half its span to center it: 3 positions with cellWidth 20 give
		// (3-1)*0.5*20 = 20.
		float hOffset = (_positionsGrid.transform.childCount - 1) * 0.5f * _positionsGrid.cellWidth;
		Vector3 gridPosition = _positionsGrid.transform.localPosition;
		gridPosition.x -= hOffset;
		_positionsGrid.transform.localPosition = gridPosition;
	}

	public void OnClickSliderButton(GameObject sender)
	{
		for(int i = 0; i < _sliderPositions.Count; i++)
		{
			if(_sliderPositions[i].Equals(sender.transform))
			{
				_centerOnChild.FocusOn(_chunksGrid.transform.GetChild(i));
			}
		}
	}

	void SetSliderPosition(int positionNumber)
	{
		if(positionNumber < _sliderPositions.Count)
		{
			_sliderDot.position = _sliderPositions[positionNumber].position;
		}else{
			Debug.LogWarning("Slider has less positions then pages are");
		}
	}
}
