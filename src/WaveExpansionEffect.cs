/*
 * Loads a ShapeExpansion prefab from Resources, makes numShapes child copies, and plays their
 * expansions as one parallel action, each starting delayBewteenSquares after the previous one.
 * Init must run before Expand, which repositions the copies and returns the action list built in
 * Init.
 */
using UnityEngine;
using lemon;

public class WaveExpansionEffect : MonoBehaviour {
	
	ShapeExpansion[] m_expansionSquares;
	ActionParallelList m_expandAction;

	public float initialSize = 0.3f;
	public float expandSize = 1.5f;
	public float expandTime = 0.3f;
	public float delayBewteenSquares = 0.06f;
	public int numShapes = 3;
	
	public Ease expandStyle;
	public Ease transparencyStyle;

	public void Init(string prefabName) {
		ShapeExpansion prefabExpansion = Resources.Load(prefabName, typeof(ShapeExpansion)) as ShapeExpansion;
		m_expansionSquares = new ShapeExpansion[numShapes];
		m_expandAction = new ActionParallelList();

		float delay = 0;
		for (int i = 0; i < numShapes; i++) {
			m_expansionSquares[i] = Object.Instantiate(prefabExpansion);

			m_expansionSquares[i].transform.parent = transform;
			m_expansionSquares[i].Init();
			
			Action shapeAction = m_expansionSquares[i].Expand(expandTime, initialSize, expandSize, expandStyle, transparencyStyle);

			// Gives each copy a staggered delay: with the defaults, three copies start at 0, 0.06
			// and 0.12 s.
			shapeAction.SetDelay(delay);
			m_expandAction.Add(shapeAction);
			delay += delayBewteenSquares;
		}
	}

	public Action Expand(Vector3 position) {
		return Expand(position, expandTime, initialSize, expandSize, expandStyle, transparencyStyle);
	}
	
	public Action Expand(Vector3 position, float time, float startSize, float size, Ease style, Ease transparencyStyle) {
		for (int i = 0; i < numShapes; i++) {
			// Places each copy slightly further along +z than the requested position.
			m_expansionSquares[i].transform.position = position + Vector3.forward * .01f;
			m_expansionSquares[i].Expand(time, startSize, size, style, transparencyStyle);
		}
		return m_expandAction;
	}
}
