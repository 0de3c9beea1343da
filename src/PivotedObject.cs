/*
 * Puts a target GameObject under a new parent that carries a PivotedObject and places the target
 * at an offset, so the parent's transform works as the pivot. GenerateGameObjectQuad builds a
 * scaled diffuse quad as that target. SetColor writes to the target's renderer material as well as
 * the stored base colour.
 */
using UnityEngine;

using lemon;

public class PivotedObject : LemonObject
{
	public GameObject target{ get; private set; }

	public static PivotedObject GenerateGameObjectQuad(Vector3 scale, Vector3 offset)
	{
		GameObject newObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
		PivotedObject result = GenerateGameObject(newObject, offset);
		// The scale goes on the quad itself, not on the pivot parent, so the parent stays
		// unscaled.
		newObject.transform.localScale = scale;

		newObject.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;
		
		return result;
	}

	public static PivotedObject GenerateGameObject(GameObject target, Vector3 offset)
	{
		GameObject newObject = new GameObject();

		PivotedObject result = newObject.AddComponent<PivotedObject>();
		result.Set(target, offset);

		return result;
	}

	public void Set(GameObject target, Vector3 offset)
	{
		this.target = target;
		// This renderer is cached once here, and SetColor uses it, so the target needs a Renderer
		// before SetColor is called.
		m_targetRender = target.GetComponent<Renderer>();

		target.transform.SetParentAndReset(transform);
		target.transform.localPosition = offset;
	}

	Renderer m_targetRender;

	public override void SetColor(Color color)
	{
		m_targetRender.material.color = color;
		base.SetColor(color);
	}
}
