using UnityEngine;

public class BoundingRectangle : MonoBehaviour
{

	public Transform TopLeft, TopRight, BottomLeft, BottomRight;
	
	public Rect _rect;
	
	public Rect Rect
	{
		get
		{
			return _rect;
		}
		private set
		{
			_rect = value;
		}
	}
	
	/// <summary>
	/// Computed once at Start, from the bottom edge up; moving the corners afterwards does not
	/// update Rect.
	/// </summary>
	public void Start()
	{
		_rect.x = TopLeft.position.x;
		_rect.y = BottomLeft.position.y;
		// Sizes are absolute, so corner order cannot give a negative size. BottomRight is only
		// used for drawing.
		_rect.width = Mathf.Abs(TopRight.position.x - TopLeft.position.x);
		_rect.height = Mathf.Abs(TopLeft.position.y - BottomLeft.position.y);
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(TopLeft.position, BottomLeft.position);
		Gizmos.DrawLine(TopLeft.position, TopRight.position);
		Gizmos.DrawLine(TopRight.position, BottomRight.position);
		Gizmos.DrawLine(BottomRight.position, BottomLeft.position);
	}
}
