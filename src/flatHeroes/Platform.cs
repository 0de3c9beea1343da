/*
 * Sets up a platform's two-sided rounded mesh and its physics joints. Init orients the platform
 * from an up vector, creates the mesh child if none is assigned and sizes it to match the
 * platform's scale. ShapeCorners and the RotateTo methods then act on that mesh, so Init must run
 * first. Pin and UnPin switch the assigned joints between holding the platform nearly in place and
 * leaving it free.
 */
using UnityEngine;
using System;
using lemon;
using lemon.storage;
using lemon.flat;
using Action = lemon.Action;


namespace flatHeroes
{	
	[Serializable]
	public class LongPlatform : Platform
	{}
	
	[Serializable]
	public class Platform : MonoBehaviour
	{
		public static float defaultLinearLimit = 0.001f;
		public static float defaultSpring = 10000;
		public static float defaultDamper = 500;
		public static float defaultMass = 5;

		[HideInInspector]
		private Vector3 m_upVector;
		
		public TwoSidedRoundedQuadrillateral twoSidedMesh;
		
		
		public ConfigurableJoint[] configurableJoints;
		
		public void Init(Vector3 upVector)
		{
			m_upVector = upVector;

			// An up vector pointing down is flipped, so the stored one never has negative y. For
			// example, (0, -1, 0) becomes (0, 1, 0), while a y of exactly 0 is kept as given.
			if (m_upVector.y<0)
			{
				m_upVector = -m_upVector;
			}

			transform.rotation = Quaternion.LookRotation(Vector3.forward, m_upVector);

			if (twoSidedMesh == null)
			{
				twoSidedMesh = TwoSidedRoundedQuadrillateral.GenerateGameObject(StyleManager.platformRoundness, 4, true);
				twoSidedMesh.transform.parent = transform;
				twoSidedMesh.transform.ResetLocal();
			}

			// The child cancels the parent's scale and the contour takes it on instead. A 4 × 0.5
			// platform therefore gets a mesh with child scale (0.25, 2, 1) and a 4 × 0.5 contour,
			// so the corner radii are not stretched.
			twoSidedMesh.transform.localScale = new Vector3(1/transform.localScale.x,1/transform.localScale.y,1/transform.localScale.z);
			twoSidedMesh.roundedQuadrilateralContourA.width = transform.localScale.x;
			twoSidedMesh.roundedQuadrilateralContourA.height = transform.localScale.y;
			twoSidedMesh.roundedQuadrilateralContourB.width = transform.localScale.x;
			twoSidedMesh.roundedQuadrilateralContourB.height = transform.localScale.y;
			twoSidedMesh.SetFrontTransparent();
			twoSidedMesh.GetFrontRenderer().enabled = false;
			twoSidedMesh.SetRearTransparent();

			if (TestSettings.Get().allowChangePaletteOnGame)
			{
				int extraIndex = 1; //0 = attack 1 = platform
				// Both sides are registered under the platform color type so that in-game palette
				// swaps recolor them.
				ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(twoSidedMesh.renderA, (Palette.ColorType) extraIndex);
				ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(twoSidedMesh.renderB, (Palette.ColorType) extraIndex);
			}
		}

		public void ShapeCorners (bool topLeft, bool topRight, bool downLeft, bool downRight)
		{
			float val = StyleManager.platformRoundness;
			// Each corner radius is the platform roundness scaled by its flag converted to a
			// float, and both contours get the same values.
			twoSidedMesh.roundedQuadrilateralContourA.cornerTopLeftRadius = 	val * Utils.BoolToFloat(topLeft);
			twoSidedMesh.roundedQuadrilateralContourA.cornerTopRightRadius = 	val * Utils.BoolToFloat(topRight);
			twoSidedMesh.roundedQuadrilateralContourA.cornerDownLeftRadius = 	val * Utils.BoolToFloat(downLeft);
			twoSidedMesh.roundedQuadrilateralContourA.cornerDownRightRadius = 	val * Utils.BoolToFloat(downRight);

			twoSidedMesh.roundedQuadrilateralContourB.cornerTopLeftRadius = 	val * Utils.BoolToFloat(topLeft);
			twoSidedMesh.roundedQuadrilateralContourB.cornerTopRightRadius = 	val * Utils.BoolToFloat(topRight);
			twoSidedMesh.roundedQuadrilateralContourB.cornerDownLeftRadius = 	val * Utils.BoolToFloat(downLeft);
			twoSidedMesh.roundedQuadrilateralContourB.cornerDownRightRadius = 	val * Utils.BoolToFloat(downRight);
		}

		public Action RotateToColor(Color color)
		{
			return twoSidedMesh.RotateToColor(color);
		}

		public Action RotateToColor(Color color, Axis axis)
		{
			return twoSidedMesh.RotateToColor(color);
		}

		public Action RotateToTransparent()
		{
			return twoSidedMesh.RotateToTransparent();
		}

		public Action RotateToTransparentAction()
		{
			return twoSidedMesh.RotateToTransparentActio();
		}

		public RotateToColorTwoSidedAction RotateToColorAction(Color color)
		{
			return twoSidedMesh.RotateToColorAction(color);
		}

		public RotateToColorTwoSidedAction RotateToColorAction(Color color, float time, Ease style, TwoSidedMeshControl.RotateDirection rotateDirection)
		{
			return twoSidedMesh.RotateToColorAction(color,time,style,rotateDirection);
		}

		public void Pin()
		{
			for (int j=0;j<configurableJoints.Length;++j)
			{
				ConfigurableJoint joint = configurableJoints[j];
				joint.anchor = Vector3.zero;
				joint.axis = Vector3.forward;
				joint.connectedAnchor = transform.localPosition;
				SoftJointLimit limit = new SoftJointLimit();
				limit.limit = 0.001f;
				limit.bounciness = 0;
				limit.contactDistance = 0;
				joint.linearLimit = limit;
				// Movement in the plane is limited to 0.001 units and depth is locked; rotation is
				// locked on every axis except z, which stays limited.
				joint.xMotion = ConfigurableJointMotion.Limited;
				joint.yMotion = ConfigurableJointMotion.Limited;
				joint.zMotion = ConfigurableJointMotion.Locked;
				joint.angularXMotion = ConfigurableJointMotion.Locked;
				joint.angularYMotion = ConfigurableJointMotion.Locked;
				joint.angularZMotion = ConfigurableJointMotion.Limited;
			}
		}

		/// <summary>
		/// Frees all six axes, leaving the anchor and limit values set by Pin as they are.
		/// </summary>
		public void UnPin()
		{
			for (int j=0;j<configurableJoints.Length;++j)
			{
				ConfigurableJoint joint = configurableJoints[j];
				joint.xMotion = ConfigurableJointMotion.Free;
				joint.yMotion = ConfigurableJointMotion.Free;
				joint.zMotion = ConfigurableJointMotion.Free;
				joint.angularXMotion = ConfigurableJointMotion.Free;
				joint.angularYMotion = ConfigurableJointMotion.Free;
				joint.angularZMotion = ConfigurableJointMotion.Free;
			}
		}
	}
}
