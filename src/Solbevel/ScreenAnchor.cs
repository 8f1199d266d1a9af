/*
 * Places the object at an edge, corner or center of an orthographic camera's view, moved inward by
 * its own half-size plus a margin. Placement runs once, shortly after the component is enabled. It
 * runs again every LateUpdate when RepeatInLateUpdate is set. Disabling the component cancels a
 * placement that is still pending. The object's own z value is kept throughout.
 */
using UnityEngine;

namespace Solbevel
{
	public class ScreenAnchor : MonoBehaviour
	{
		enum AnchorPoint
		{
			TopLeft, 
			TopRight, 
			BottomLeft, 
			BottomRight,
			CenterLeft,
			CenterRight,
			Left,
			Right,
			TopCenter,
			BottomCenter,
			MiddleCenter,
			Top,
			Bottom


		}



		[SerializeField] Camera _camera;
		[SerializeField] AnchorPoint _type;
		public bool WorldSpace;
		public bool RepeatInLateUpdate = false;
		[SerializeField] float _margin = 0.2f;
		
		void OnEnable()
		{
			Invoke("UpdateAnchor",0.01f);
		}
		
		void OnDisable()
		{
			CancelInvoke();
		}
		
		void LateUpdate()
		{
			if(!RepeatInLateUpdate)return;
			
			UpdateAnchor();
		}


		private void UpdateAnchor()
		{
			if(_camera == null) _camera = Camera.main;
			float width= 0, height =0;

			// width and height are half the visible area in world units. They come from
			// tk2dCamera's ScreenExtents when that component is present, and otherwise from the
			// orthographic size.
			if(_camera.GetComponent<tk2dCamera>())
			{
				tk2dCamera tkcam = _camera.GetComponent<tk2dCamera>();
				width = tkcam.ScreenExtents.width/2;
				height = tkcam.ScreenExtents.height/2;
			}
			else
			{
				// Example: orthographicSize 5 on a 1600x1000 view gives unitSizeRatio 10/1000 =
				// 0.01, half-width 1600*0.01/2 = 8 and half-height 5.
				float unitSizeRatio = _camera.orthographicSize *2 / Screen.height;
				width = _camera.pixelWidth * unitSizeRatio/2;
				height = _camera.orthographicSize;
			}
			
			Vector3 extent;
			// The half-size comes from the Collider bounds when there is one, and otherwise from
			// the Renderer, so the object needs one of the two.
			if(GetComponent<Collider>())
				extent = GetComponent<Collider>().bounds.extents;
			else
			 extent = GetComponent<Renderer>().bounds.extents;
			

			Vector3 screenPos;
			if(!WorldSpace)
				screenPos =	transform.localPosition;
			else 
				screenPos =	transform.position;
			// z is saved here so that the repositioning changes only x and y.
			float zVal = screenPos.z;

			switch (_type)
			{
				case AnchorPoint.TopLeft:
					// Example: width 8, height 5, extent 0.5 and margin 0.2 give x = -8+0.5+0.2 =
					// -7.3 and y = 5-0.5-0.2 = 4.3.
					screenPos = new Vector3(-width + extent.x + _margin, height - extent.y  - _margin);
					break;
				case AnchorPoint.TopRight:
					screenPos = new Vector3(width - extent.x - _margin, height - extent.y - _margin);
					break;
				case AnchorPoint.TopCenter:
					screenPos = new Vector3(0, height - extent.y - _margin);
					break;
				case AnchorPoint.BottomLeft:
					screenPos = new Vector3(-width + extent.x + _margin, -height + extent.y + _margin);
					break;
				case AnchorPoint.BottomRight:
					screenPos = new Vector3(width - extent.x - _margin, -height + extent.y + _margin);
					break;
				case AnchorPoint.BottomCenter:
					screenPos = new Vector3(0, -height + extent.y + _margin);
					break;
				case AnchorPoint.CenterLeft:
					screenPos = new Vector3(-width + extent.x + _margin, 0);
					break;
				case AnchorPoint.CenterRight:
					screenPos = new Vector3(width - extent.x - _margin, 0);
					break;
				case AnchorPoint.MiddleCenter:
					screenPos = new Vector3(0, 0);
					break;
				case AnchorPoint.Left:
					// Left, Right, Top and Bottom set one axis and keep the other axis from the
					// position read above.
					screenPos = new Vector3(-width + extent.x + _margin, screenPos.y);
					break;
				case AnchorPoint.Right:
					screenPos = new Vector3(width - extent.x - _margin, screenPos.y);
					break;
				case AnchorPoint.Top:
					screenPos = new Vector3(screenPos.x, height - extent.y - _margin);
					break;
				case AnchorPoint.Bottom:
					screenPos = new Vector3(screenPos.x, -height + extent.y + _margin);
					break;
			}

			// The offset is added to the camera's world position, including the camera's z. The
			// saved z is then restored in the same space, local or world, that it was read from.
			transform.position = _camera.transform.position + screenPos;
			if(!WorldSpace)
			{
				screenPos = transform.localPosition;
				screenPos.z = zVal;
				transform.localPosition = screenPos;
			}
			else 
			{
				screenPos = transform.position;
				screenPos.z = zVal;
				transform.position = screenPos;
			}
		}
	}
}
