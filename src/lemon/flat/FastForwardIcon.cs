using System;
using UnityEngine;

namespace lemon.flat
{
	public class FastForwardIcon : LemonObject 
	{
		public enum IconVersion{

			v0,
			v1
		}
		public enum AnimationType{

			SeparateTriangles,
			ContinuousShape
		}

		public float showTime = 0.3f;
		public float hideTime = 0.15f;

		private Triangle m_triangleA = null;
		private Triangle m_triangleB = null;
		public float startAnimationTime = 0.2f;
		public float exitAnimationTime = 0.2f;

		private Shape m_roundedTriangleA = null;
		private Shape m_roundedTriangleB = null;
		public float scaleTo = 0.22f;
		public float initialCircleRadius = 0.16f;
		public float cornerRadious = 0.05f;
		public Vector3 circleOffset = new Vector3 (-0.15f,0,0);

		private Renderer m_triangleARenderer = null;
		private Renderer m_triangleBRenderer = null;

		protected ActionParallelList m_convertToNextFrame;
		protected ActionParallelList m_restoreToPoint;

		public ActionParallelList m_setUpShow;

		private FastForwardIcon.IconVersion m_iconVersion = IconVersion.v0;
		private FastForwardIcon.AnimationType m_animationsType = AnimationType.SeparateTriangles;

		public static FastForwardIcon GenerateGameObject()
		{
			GameObject ffI_Obj = new GameObject ();
			#if UNITY_EDITOR
			DestroyImmediate (ffI_Obj.GetComponent<Collider> ());
			#else
			Destroy(ffI_Obj.GetComponent<Collider>());
			#endif
			FastForwardIcon FFI = ffI_Obj.AddComponent<FastForwardIcon> ();
			return FFI;
		}

		public void Init( FastForwardIcon.AnimationType  animationsType, FastForwardIcon.IconVersion iconVersion )
		{
			name = "FastFordwardIcon";
			m_iconVersion = iconVersion;
			m_animationsType = animationsType;
			switch(m_iconVersion)
			{
				case IconVersion.v0:
				{
					Triangle triP =  Resources.Load ("triangle", typeof(Triangle)) as Triangle;
					m_triangleA = GameObject.Instantiate<Triangle> (triP);
					m_triangleA.transform.parent = transform;
					m_triangleA.Init ();
					m_triangleA.transform.position = new Vector3(-0.9f,0,0);
					m_triangleA.transform.Rotate (Vector3.forward*270f);
					m_triangleA.topPos = 0f;
					m_triangleA.downPos = 0f;
					m_triangleA.overture = Mathf.PI*0.5f;
					m_triangleA.gameObject.SetActive (false);
					m_triangleARenderer = m_triangleA.GetComponent<Renderer> ();
					m_triangleARenderer.material.shader = ShaderUtils.diffuse;

					m_triangleB = GameObject.Instantiate<Triangle> (triP);
					m_triangleB.transform.parent = transform;
					m_triangleB.Init ();
					m_triangleB.transform.position = new Vector3(0,0,0);
					m_triangleB.transform.Rotate (Vector3.forward*270f);
					m_triangleB.topPos = 0f;
					m_triangleB.downPos = 0f;
					m_triangleB.overture = Mathf.PI*0.5f;
					m_triangleB.gameObject.SetActive (false);
					m_triangleBRenderer = m_triangleB.GetComponent<Renderer> ();
					m_triangleBRenderer.material.shader = ShaderUtils.diffuse;
				}break;
				case IconVersion.v1:
				{
					float h = Mathf.Sqrt(0.75f)*0.5f;
					CircleContour circleA = new CircleContour ();
					circleA.radious = initialCircleRadius;
					circleA.transform.Rotate (Vector3.forward*45f);
					circleA.transform.localPosition = circleOffset;
					TriangleRoundedCornersContour triContourA = new TriangleRoundedCornersContour ();
					triContourA.cornerRadius = cornerRadious;
					triContourA.topPos = new Vector3(-h,0.5f,0);
					triContourA.rightPos = new Vector3(h,0,0);
					triContourA.leftPos = new Vector3(-h,-0.5f);
					m_roundedTriangleA = Shape.GenerateGameObject ();
					m_roundedTriangleA.SetOutContours (circleA, triContourA);
					m_roundedTriangleA.transform.SetParentAndReset (transform);

					CircleContour circleB = new CircleContour ();
					circleB.radious = initialCircleRadius;
					circleB.transform.Rotate (Vector3.forward*45f);
					circleB.transform.localPosition = Vector3.right*-0.72f + circleOffset;
					TriangleRoundedCornersContour RTriContourB = new TriangleRoundedCornersContour ();
					RTriContourB.cornerRadius = cornerRadious;
					RTriContourB.topPos = new Vector3(-h,0.5f,0);
					RTriContourB.rightPos = new Vector3(h,0,0);
					RTriContourB.leftPos = new Vector3(-h,-0.5f);
					m_roundedTriangleB = Shape.GenerateGameObject ();
					m_roundedTriangleB.transform.SetParentAndReset (transform);
					m_roundedTriangleB.transform.localPosition = Vector3.right*0.72f;
					m_roundedTriangleB.SetOutContours (circleB, RTriContourB);

					transform.localScale = Vector3.zero;
				}break;
			}

			InitAnimations();
		}

		private void InitAnimations()
		{
			switch (m_iconVersion) 
			{
				case IconVersion.v0:
				{
					m_setUpShow = new ActionParallelList ();
					m_setUpShow.Add (new ActivateGameObject (m_triangleA.gameObject, true));
					m_setUpShow.Add (new ActivateGameObject (m_triangleB.gameObject, true));
					m_setUpShow.Add (new Triangle.SetEdgeAction (m_triangleA, Vertical.Top, 0f));
					m_setUpShow.Add (new Triangle.SetEdgeAction (m_triangleA, Vertical.Down, 0f));
					m_setUpShow.Add (new Triangle.SetEdgeAction (m_triangleB, Vertical.Top, 0f));
					m_setUpShow.Add (new Triangle.SetEdgeAction (m_triangleB, Vertical.Down, 0f));
					m_show.Add (m_setUpShow);

					switch (m_animationsType) 
					{
						case AnimationType.SeparateTriangles:
						{
							m_show.Add (m_triangleA.MoveTop (1f, startAnimationTime, Ease.InCirc));
							m_show.Add (m_triangleB.MoveTop (1f, startAnimationTime, Ease.InCirc));

						}break;
						case AnimationType.ContinuousShape:
						{
							m_show.Add (m_triangleA.MoveTop (1f, startAnimationTime * 0.5f, Ease.InCirc));
							m_show.Add (new DelayedAction (m_triangleB.MoveTop (1f, startAnimationTime * 0.36f, Ease.InCirc), startAnimationTime * 0.5f));
						}break;
					}



					ActionParallelList exitAnim = new ActionParallelList ();
					switch (m_animationsType) 
					{
						case AnimationType.SeparateTriangles:
						{
							exitAnim.Add (m_triangleA.MoveDown (1f, exitAnimationTime, Ease.InCirc));
							exitAnim.Add (m_triangleB.MoveDown (1f, exitAnimationTime, Ease.InCirc));
						}break;
						case AnimationType.ContinuousShape:
						{
							float ratio = 0.6f;
							exitAnim.Add (m_triangleA.MoveDown (1f, exitAnimationTime*ratio, Ease.InCirc));
							exitAnim.Add (new DelayedAction(m_triangleB.MoveDown (1f, exitAnimationTime*(1f-ratio), Ease.InCirc),exitAnimationTime*ratio));
						}break;
					}



					ActionParallelList disapearActive = new ActionParallelList ();
					disapearActive.Add (new ActivateGameObject (m_triangleA.gameObject, false));
					disapearActive.Add (new ActivateGameObject (m_triangleB.gameObject, false));

					ActionList disapearList = new ActionList ();
					disapearList.name = "hide fastforward icon";
					disapearList.Add (exitAnim);
					disapearList.Add (disapearActive);

					m_hide.Add (disapearList);
				}break;
				case IconVersion.v1:
				{
					ScaleInterpolation load = new ScaleInterpolation(transform,scaleTo,showTime,Ease.OutBack);
					load.useCurrentValueAsStart = true;
					ScaleInterpolation unload = new ScaleInterpolation(transform,Vector3.zero,hideTime,Ease.InBack);
					unload.useCurrentValueAsStart = true;
					m_show.Add(load);
					m_showImmediate.Add(new SetScaleAction(transform,Vector3.one*scaleTo));
					m_hide.Add(unload);


					m_convertToNextFrame = new ActionParallelList ();
					m_convertToNextFrame.Add(new Shape.InterpolateBlend(m_roundedTriangleA,1f,startAnimationTime,Ease.OutQuadCubic));
					m_convertToNextFrame.Add(new Shape.InterpolateBlend(m_roundedTriangleB,1f,startAnimationTime,Ease.OutQuadCubic));

					m_restoreToPoint = new ActionParallelList ();
					m_restoreToPoint.Add(new Shape.InterpolateBlend(m_roundedTriangleA,0f,exitAnimationTime,Ease.OutQuadCubic));
					m_restoreToPoint.Add(new Shape.InterpolateBlend(m_roundedTriangleB,0f,exitAnimationTime,Ease.OutQuadCubic));
				}break;
			}
		}

		public	void SetPosition2D(float x, float y)
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint (new Vector3(x,y,40f));
			transform.position = pos;
		}
		public	void SetPosition2D(float x, float y, float depht)
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint (new Vector3(x,y,depht));
			transform.position = pos;
		}

		public override void SetColor (Color color)
		{
			base.SetColor (color);
			switch(m_iconVersion)
			{
				case IconVersion.v0:
				{
					m_triangleARenderer.material.color = color;
					m_triangleBRenderer.material.color = color;
				}break;
				case IconVersion.v1:
				{
					m_roundedTriangleA.color = color;
					m_roundedTriangleB.color = color;
				}break;
			}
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
