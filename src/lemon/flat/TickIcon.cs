using System;
using UnityEngine;

namespace lemon.flat
{
	public class TickIcon : LemonObject 
	{
		public Shape m_rectangleA = null;
		public Shape m_rectangleB = null;

		public float startAnimationTime = 0.3f;
		public float exitAnimationTime = 0.4f;
		private float cornersRoundness = 0.1f;
		private float tickWidth = 0.8f;
		private float tickLenght = 8f;
		private float piecesLongFactor = 0.32f;
		private float tickAngle = 90f;

		private QuadRoundedCornersContour m_quadrilateralA = null;
		private QuadRoundedCornersContour m_quadrilateralB = null;

		protected ActionList m_showTick;
		protected ActionList m_disapear;

		private Rectangle.SetEdgeAction m_setUpNorthA;
		private Rectangle.SetEdgeAction m_setUpSouthA;
		private Rectangle.SetEdgeAction m_setUpNorthB;
		private Rectangle.SetEdgeAction m_setUpSouthB;

		public static TickIcon GenerateObject()
		{
			GameObject obj = new GameObject ("TickIcon");
			#if UNITY_EDITOR
			DestroyImmediate (obj.GetComponent<Collider> ());
			#else
			Destroy (obj.GetComponent<Collider> ());
			#endif
			obj.AddComponent<MeshFilter>();
			obj.AddComponent<MeshRenderer>();
			TickIcon icon = obj.AddComponent<TickIcon> ();
			icon.Init ();
			return icon;
		}

		public void Init()
		{
			float beta = (180f - tickAngle) * 0.5f;
			float h = Mathf.Sin (beta);
			Vector3 localPos = new Vector3 (-(tickLenght*piecesLongFactor + h*tickWidth)*0.5f, -0.02922535f, 0f);

			cornersRoundness = flatHeroes.StyleManager.Get().tickRoundness;

			m_quadrilateralA = new QuadRoundedCornersContour ();
			m_quadrilateralA.width = 1f;
			m_quadrilateralA.height = 1f;
			m_quadrilateralA.cornerTopLeftRadius = cornersRoundness;
			m_quadrilateralA.cornerTopRightRadius = cornersRoundness;
			m_quadrilateralA.cornerDownLeftRadius = 0;
			m_quadrilateralA.cornerDownRightRadius = 0;
			m_quadrilateralA.numSegmentsPerCorner = 8;

			m_rectangleA = Shape.GenerateGameObject ();
			m_rectangleA.SetOutContour (m_quadrilateralA);


			m_rectangleA.transform.parent = transform;
			m_rectangleA.transform.position = localPos;
			m_rectangleA.transform.Rotate(Vector3.forward*40f);

			m_quadrilateralB = new QuadRoundedCornersContour ();
			m_quadrilateralB.width = 1f;
			m_quadrilateralB.height = 1f;
			m_quadrilateralB.cornerTopLeftRadius = cornersRoundness;
			m_quadrilateralB.cornerTopRightRadius = 0;
			m_quadrilateralB.cornerDownLeftRadius = cornersRoundness;
			m_quadrilateralB.cornerDownRightRadius = cornersRoundness;
			m_quadrilateralB.numSegmentsPerCorner = 12;

			m_rectangleB = Shape.GenerateGameObject ();
			m_rectangleB.SetOutContour (m_quadrilateralB);

			m_rectangleB.transform.parent = transform;
			m_rectangleB.transform.position = new Vector3(0.8023399f,0.06336689f,0);
			m_rectangleB.transform.Rotate(Vector3.forward*130f);

			InitAnimations ();

			UpdateValues ();
		}

		public void InitAnimations()
		{
			m_showTick = new ActionList ();
			m_show.Add (m_showTick);

			ActionParallelList setUp = new ActionParallelList ();
			setUp.Add (new ActivateGameObject (m_rectangleA.gameObject, true));
			setUp.Add (new ActivateGameObject (m_rectangleB.gameObject, true));
			Mesh messhA = m_rectangleA.GetComponent<MeshFilter> ().mesh;
			Mesh messhB = m_rectangleB.GetComponent<MeshFilter> ().mesh;
			m_showTick.Add (setUp);
			m_showTick.Add (new RecalculateMeshBoundsAction(messhA));
			m_showTick.Add (new RecalculateMeshBoundsAction(messhB));

			ActionParallelList disapearAA = new ActionParallelList ();

			ActionParallelList disapearA = new ActionParallelList ();
			disapearA.Add (new ActivateGameObject(m_rectangleA.gameObject,false));
			disapearA.Add (new ActivateGameObject(m_rectangleB.gameObject,false));

			m_disapear = new ActionList ();
			m_disapear.Add (disapearAA);
			m_disapear.Add (disapearA);
			m_hide.Add(m_disapear);
		}

		public void UpdateValues()
		{
			float tickAngleRad = (180f - tickAngle)* 0.5f;
			float junctionSize = Mathf.Sin(tickAngleRad);

			float sizeA = piecesLongFactor*tickLenght * junctionSize;
			float sizeB = (1f-piecesLongFactor)*tickLenght * junctionSize;

			m_quadrilateralA.width = tickWidth;
			m_quadrilateralA.height = sizeA;

			m_quadrilateralB.width = tickWidth;
			m_quadrilateralB.height = sizeB;
		}

		public void SetPosition2D(float x, float y)
		{
			Vector3 pos = Camera.main.ScreenToWorldPoint (new Vector3(x,y,2f));
			transform.position = pos;
		}

		public override void SetColor (Color color)
		{
			base.SetColor (color);
			m_rectangleA.GetComponent<Renderer> ().material.color = color;
			m_rectangleB.GetComponent<Renderer> ().material.color = color;
		}

		public override void ActivateRenderer(bool active)
		{
			m_rectangleA.GetComponent<Renderer> ().enabled = active;
			m_rectangleB.GetComponent<Renderer> ().enabled = active;
			base.ActivateRenderer (active);
		}

		public override Action Show ()
		{
			return m_showTick;
		}
			
		public override Action Hide ()
		{
			return m_disapear;
		}
	}
}
