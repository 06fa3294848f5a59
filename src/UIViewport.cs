/*
 * Fits this camera's viewport to the screen area between two world-space markers as seen by
 * sourceCamera, recalculating every frame after other updates. The camera is disabled while the
 * top-left marker is inactive.
 */
using UnityEngine;

[RequireComponent(typeof(Camera)), ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate()
	{
		if (null != topLeft && null != bottomRight)
		{
			if (topLeft.gameObject.activeInHierarchy)
			{
				Vector3 c0 = sourceCamera.WorldToScreenPoint(topLeft.position);
				Vector3 c1 = sourceCamera.WorldToScreenPoint(bottomRight.position);
				// Screen y grows upward, so the bottom marker supplies the rect's y. On a 1000x500
				// screen with corners at (100,400) and (300,200), the rect is (0.1, 0.4, 0.2,
				// 0.4).
				Rect rect = new Rect(c0.x / Screen.width, c1.y / Screen.height, (c1.x - c0.x) / Screen.width, (c0.y - c1.y) / Screen.height);

				// Orthographic size scales with the viewport's height fraction, so fullSize 1 at a
				// height of 0.4 gives 0.4.
				float os = fullSize * rect.height;

				// Values are written only when they differ from the camera's current ones.
				if (rect != mCam.rect) mCam.rect = rect;
				if (mCam.orthographicSize != os) mCam.orthographicSize = os;
				mCam.enabled = true;
			}
			else
			{
				mCam.enabled = false;
			}
		}
	}
}
