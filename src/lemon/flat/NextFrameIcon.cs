using System;
using UnityEngine;

namespace lemon.flat
{
	public class NextFrameIcon : LemonObject 
	{
		public float showTime = 0.3f;
		public float hideTime = 0.15f;

		private Shape m_roundedSquare = null;
		private Shape m_roundedTriangle = null;
		public float startAnimationTime = 0.2f;
		public float exitAnimationTime = 0.2f;
		public float initiaCircleRadious = 0.16f;
		public float cornerRadious = 0.05f;
		public Vector3 circleOffset = new Vector3 (-0.15f,0,0);

		protected ActionParallelList m_convertToNextFrame;
		protected ActionParallelList m_restoreToPoint;

		public ActionParallelList m_setUpShow;

		public static NextFrameIcon GenerateGameObject()
		{
			GameObject ffI_Obj = new GameObject ();
			#if UNITY_EDITOR
			DestroyImmediate (ffI_Obj.GetComponent<Collider> ());
			#else
			Destroy(ffI_Obj.GetComponent<Collider>());
			#endif
			NextFrameIcon FFI = ffI_Obj.AddComponent<NextFrameIcon> ();
			return FFI;
		}

		public void Init()
		{
			name = "FastFordwardIcon";
			float h = Mathf.Sqrt(0.75f)*0.5f;
			CircleContour circleA = new CircleContour ();
			circleA.radious = initiaCircleRadious;
			circleA.transform.Rotate (Vector3.forward*45f);
			circleA.transform.localPosition = circleOffset;
			QuadRoundedCornersContour quadContourA = new QuadRoundedCornersContour ();
			quadContourA.cornerRadius = cornerRadious;
			quadContourA.height = 1f;
			quadContourA.width = 0.32f;
			quadContourA.cornerRadius = cornerRadious;
			m_roundedSquare = Shape.GenerateGameObject ();
			m_roundedSquare.SetOutContours (circleA, quadContourA);
			m_roundedSquare.transform.SetParentAndReset (transform);

			CircleContour circleB = new CircleContour ();
			circleB.radious = initiaCircleRadious;
			circleB.transform.Rotate (Vector3.forward*45f);
			circleB.transform.localPosition = Vector3.right*-0.72f + circleOffset;
			TriangleRoundedCornersContour RTriContourB = new TriangleRoundedCornersContour ();
			RTriContourB.cornerRadius = cornerRadious;
			RTriContourB.topPos = new Vector3(-h,0.5f,0);
			RTriContourB.rightPos = new Vector3(h,0,0);
			RTriContourB.leftPos = new Vector3(-h,-0.5f);
			m_roundedTriangle = Shape.GenerateGameObject ();
			m_roundedTriangle.transform.SetParentAndReset (transform);
			m_roundedTriangle.transform.localPosition = Vector3.right*0.72f;
			m_roundedTriangle.SetOutContours (circleB, RTriContourB);

			transform.localScale = Vector3.zero;

			InitAnimations ();
		}

		private void InitAnimations()
		{
			ScaleInterpolation load = new ScaleInterpolation(transform,Vector3.one,showTime,Ease.OutBack);
			load.useCurrentValueAsStart = true;
			ScaleInterpolation unload = new ScaleInterpolation(transform,Vector3.zero,hideTime,Ease.InBack);
			unload.useCurrentValueAsStart = true;
			m_show.Add(load);
			m_showImmediate.Add(new SetScaleAction(transform,Vector3.one));
			m_hide.Add(unload);


			m_convertToNextFrame = new ActionParallelList ();
			m_convertToNextFrame.Add(new Shape.InterpolateBlend(m_roundedSquare,1f,startAnimationTime,Ease.OutQuadCubic));
			m_convertToNextFrame.AddWithDelay(new Shape.InterpolateBlend(m_roundedTriangle,1f,startAnimationTime*0.6f,Ease.OutQuadCubic),startAnimationTime*0.4f);

			m_restoreToPoint = new ActionParallelList ();
			m_restoreToPoint.AddWithDelay(new Shape.InterpolateBlend(m_roundedSquare,0f,exitAnimationTime*0.8f,Ease.OutQuadCubic),exitAnimationTime*0.2f);
			m_restoreToPoint.Add(new Shape.InterpolateBlend(m_roundedTriangle,0f,exitAnimationTime,Ease.OutQuadCubic));
		}

		public	void SetPosition2D(float x, float y)
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint (new Vector3(x,y,40f));
			transform.position = pos;
		}

		public override void SetColor (Color color)
		{
			base.SetColor (color);
			m_roundedSquare.color = color;
			m_roundedTriangle.color = color;
		}

		public Action ActivateSymbol()
		{
			return m_convertToNextFrame;
		}

		public Action DeactivateSymbol()
		{
			return m_restoreToPoint;
		}

		public Action ResetShow()
		{
			return m_setUpShow;
		}
	}
}
