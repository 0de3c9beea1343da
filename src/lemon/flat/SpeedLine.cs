/*
 * A pooled line effect. Its show action moves the object along direction while its Y scale grows,
 * holds and shrinks. It then hides the object and, if isInAPool, returns it to the SpeedLine pool.
 * Init must run before Prepare or OnActive, because those overwrite the move and scale targets for
 * each use. Awake calls Init only for pooled instances.
 */
using UnityEngine;
using lemon;

namespace lemon.flat
{
	public class SpeedLine : LemonObject {
		GameObject m_quad;
		PositionInterpolationRelative move;
		ScaleYInterpolation scaleTo;

		public bool matchScale = false;
		public bool isInAPool = false;

		public float animationTime = 0.5f;

		public float growUpAlphaTime = 0.6f;
		public float shrinkAlphaTime = 0.35f;
		public float moveAlphaTime = 1;

		public Vector3 direction;
		public float distance;

		public float minScale = 0.1f;
		public float maxScale = 0.2f;

		public Ease moveEase = Ease.OutSin;

		public SpeedLine() {

			direction = Vector3.up; 
			distance = 1;
		}

		public static SpeedLine GenerateGameObject () {
			GameObject go = new GameObject();
			go.name = "Speed Line";
			SpeedLine t = go.AddComponent<SpeedLine>();

			return  t;
		}
		
		protected override void Awake () {
			base.Awake();
			if (isInAPool)
				Init();
		}

		public void Init() {
			// An X scale of 0.008 keeps the line thin, and a Y scale of 0 hides it until scaleTo
			// grows it.
			transform.localScale = new Vector3(0.008f, 0, 1);
			m_quad=GameObject.CreatePrimitive(PrimitiveType.Quad);
			GameObject.Destroy(m_quad.GetComponent<Collider>());
			m_quad.transform.SetParentAndReset(transform);
			m_quad.transform.localPosition = Vector3.down * 1;
			m_quad.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
			
			// The targets start at zero, and Prepare and OnActive fill them in before each show.
			float dst = 0;
			Vector3 dir = Vector3.zero;
			move = new PositionInterpolationRelative (transform, dir, animationTime * moveAlphaTime, moveEase);
			scaleTo = new ScaleYInterpolation (transform, dst, animationTime * growUpAlphaTime, Ease.OutQuad);
			
			// This is the hold time between growing and shrinking. With the defaults it is 0.5 *
			// (1 - 0.6 - 0.35) = 0.025 s.
			float timeAlive = animationTime * (1.0f - growUpAlphaTime - shrinkAlphaTime);
			
			
			ActionList action = new ActionList ();
			action.Add (scaleTo);
			action.Add (new WaitAction(timeAlive));
			action.Add (new ScaleYInterpolation (transform, 0, animationTime * shrinkAlphaTime, Ease.OutCubic));
			action.Add(Hide ());
			action.Add(new DelegateAction(OnFinish));
			
			m_show.Add(new SetScaleYAction(transform, 0));
			m_show.Add (move);
			m_show.Add (action);
		}
		
		public void Prepare(Vector3 direction, float distance, Vector3 position) {
			// The move ends distance units along direction, measured from the position set below.
			move.end = direction * distance;
			this.direction = direction;
			
			transform.position = position;
			transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
		}

		public override void OnActive () {
			// Each activation draws a new final length. With matchScale set, the move distance
			// equals that length and replaces the distance given to Prepare.
			scaleTo.end = Random.Range(minScale, maxScale);
			if (matchScale)
				move.end = direction * scaleTo.end;
		}

		public override void SetColor(Color color) {
			base.SetColor(color);
			m_quad.GetComponent<Renderer>().material.color = color;
		}
		
		void OnFinish() {
			if (isInAPool)
				InstancePoolManager<SpeedLine>.Get().AddInstanceToPool(this);
		}

	}
	
}
