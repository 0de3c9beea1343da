/*
 * Tracks the primary mouse button as a static gesture state, updated once per frame by whichever
 * instance runs. Each Update clears the per-frame outputs and records the start of a press. While
 * the button is held, it computes drags since the press and since the last frame, in pixels and
 * centimetres. It also produces versions of those drags restricted to one axis.
 */
using UnityEngine;

namespace lemon
{
public class Touch : MonoBehaviour 
{
	static int touchId = 0;
	static float doubleClickWindow = 0.2f;
	static float doubleStartTime = 0.0f;
	static float touchStartTime = 0.0f;
	static Vector3 touchStartPos = Vector3.zero;
	static Vector3 dirMask = Vector3.zero;
	static Vector3 lastFrameMousePos = Vector3.zero;

	/// <summary>
	/// Set on each press and never cleared by Update, so it stays true until the next press.
	/// </summary>
	public static bool doubleClick{
		get;
		private set;
	}

	public static Vector3 dragVector{
		get;
		private set;
	}

	public static Vector3 frameDragVector{
		get;
		private set;
	}

	public static Vector3 dragVectorInCm{
		get;
		private set;
	}

	public static Vector3 frameDragVectorInCM{
		get;
		private set;
	}

	public static Vector3 clampedDragVector{
		get;
		private set;
	}

	public static Vector3 clampedFrameDrag{
		get;
		private set;
	}

	public static Vector3 clampedDragInCM{
		get;
		private set;
	}

	public static Vector3 clampedFrameDragInCM{
		get;
		private set;
	}

	public static float touchTime{
		get;
		private set;
	}

	/// <summary>
	/// Real seconds the held pointer has moved less than about 0.7 pixels per frame (frame drag
	/// sqrMagnitude under 0.5).
	/// </summary>
	public static float stopedTime{
		get;
		private set;
	}

	void Update()
	{
		dragVector = Vector3.zero;
		frameDragVector = Vector3.zero;
		dragVectorInCm = Vector3.zero;
		frameDragVectorInCM = Vector3.zero;
		clampedDragVector = Vector3.zero;
		clampedFrameDrag = Vector3.zero;
		clampedDragInCM = Vector3.zero;
		clampedFrameDragInCM = Vector3.zero;
		touchTime = 0.0f;
		float lastStopedTime = stopedTime;
		stopedTime = 0.0f;
		
		if(Input.GetMouseButtonDown(0))
		{
			touchId++;
			touchStartPos = Input.mousePosition;
			lastFrameMousePos = Input.mousePosition;
			dirMask = Vector3.zero;
			touchStartTime = Time.realtimeSinceStartup;
			// A press within 0.2 real seconds of the previous first press counts as a double
			// click. The start time is then set to a fixed early value, so once more than 0.5 s
			// have passed since startup the next press begins a new pair.
			if(Time.realtimeSinceStartup - doubleStartTime <= doubleClickWindow)
			{
				doubleClick = true;
				doubleStartTime = doubleClickWindow + 0.1f;
			}
			else
			{
				doubleClick = false;
				doubleStartTime = Time.realtimeSinceStartup;	
			}
		}

		if (Input.GetMouseButton (0)) {

			touchTime = Time.realtimeSinceStartup - touchStartTime;
			dragVector = Input.mousePosition - touchStartPos;
			frameDragVector = Input.mousePosition - lastFrameMousePos;
			lastFrameMousePos = Input.mousePosition;
			Vector3 dirNormalized = dragVector.normalized;
			// Pixels to centimetres: dpi gives inches, and 0.3937 is inches per centimetre;
			// the same factor appears below. Screen.dpi of zero makes these
			// infinite.
			float mouseDistCM = dragVector.magnitude / Screen.dpi / 0.3937f;
			
			// Once the drag exceeds 0.6 cm an axis is chosen: horizontal if the drag is within 60
			// degrees of it, otherwise vertical. Example: a drag of (100, 30) px has a dot of
			// about 0.96, giving Vector3.right.
			if(dirMask.sqrMagnitude == 0.0f && mouseDistCM > 0.6f)
			{
				if(Mathf.Abs(Vector3.Dot(dirNormalized, Vector3.right)) > 0.5)
				{
					dirMask = Vector3.right;
				}
				else
				{
					dirMask = Vector3.up;
				}
			}
			else{
				dirNormalized = dirMask;
				// Clamped vectors keep only the chosen axis; they stay zero before an axis is
				// chosen and on the frame it is chosen.
				clampedDragVector = new Vector3(dirMask.x*dragVector.x, dirMask.y*dragVector.y, dirMask.z*dragVector.z);

				clampedFrameDrag = new Vector3(dirMask.x*frameDragVector.x, dirMask.y*frameDragVector.y, dirMask.z*frameDragVector.z);
			}

			dragVectorInCm = dragVector / (Screen.dpi * 0.3937f);
			frameDragVectorInCM = frameDragVector / (Screen.dpi * 0.3937f);
			clampedDragInCM = clampedDragVector / (Screen.dpi * 0.3937f);
			clampedFrameDragInCM = clampedFrameDrag / (Screen.dpi * 0.3937f);

			if(frameDragVector.sqrMagnitude < 0.5f)
			{
				stopedTime = lastStopedTime + Time.unscaledDeltaTime;
			}
			else
			{
				stopedTime = 0.0f;
			}
		}
		else
		{
			stopedTime = 0.0f;
		}


	}


}
}
