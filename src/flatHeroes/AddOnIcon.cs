/*
 * Builds a round icon from the "circle" resource and parents the circle to this object. The show
 * list sets the circle's outer radius to zero and its scale to one, then plays its expand
 * animation. The hide list shrinks it to zero scale over 0.3. The circle's renderer is registered
 * with the palette action under the Special color type, and the object stays inactive until it is
 * shown.
 */
using UnityEngine;
using lemon;
using lemon.runtime;
using lemon.flat;

namespace flatHeroes{
	public class AddOnIcon : LemonObject{
		
		public Circle m_circle;
		
		private float m_iconSize = 1f;
		/// <summary>
		/// Setting the size re-runs UpdateExpand, which uses m_circle, so Init must already have
		/// created the circle.
		/// </summary>
		public float iconSize{get{return m_iconSize;} set{m_iconSize = value; UpdateExpand();}}
		
		public AddOnIcon(){}
		
		public static AddOnIcon GenerateObject(string letter){
			GameObject node = new GameObject("AddOnIcon");
			AddOnIcon icon = node.AddComponent<AddOnIcon>();
			icon.Init();
			return icon;
		}
		
		public virtual void Init(){
			name = "Add On Icon";
			// The circle is spawned at x = 1000 and only moved to the origin and parented to this
			// icon after its own Init has run.
			m_circle = Object.Instantiate(Resources.Load("circle", typeof(Circle)), Vector3.right*1000, Quaternion.identity) as Circle;
			m_circle.numSegments = 32;
			m_circle.Init();
			m_circle.transform.position = Vector3.zero;
			m_circle.transform.parent = transform;
			
			m_show.Add(new Circle.SetOutRadious(m_circle, 0));
			m_show.Add(new SetScaleAction(m_circle.transform, Vector3.one));
			m_show.Add(m_circle.Expand());
			
			UpdateExpand();
			m_hide.Add(new ScaleInterpolation(m_circle.transform, Vector3.zero, 0.3f, Ease.InBack));

			
			ChangeColorPaletteAction.Get().AddRendererShader(m_circle.GetComponent<Renderer>(), Palette.ColorType.Special);
			
			gameObject.SetActive(false);
		}
		
		private void UpdateExpand(){
			float middleRadious = m_iconSize*0.5f;
			// With the default size of 1, middleRadious is 0.5, so the two radius arguments are
			// 0.46 and 0.5.
			m_circle.Expand(0, 0, middleRadious*0.92f, middleRadious, 0.8f, 0.8f, 0.06f, Ease.OutBack);
		}
		
		public override Action Show(){
			return m_show;
		}
		
		public override Action Hide(){
			return m_hide;
		}
		
		public override void SetColor(Color color){
			m_circle.GetComponent<Renderer>().material.color = color;
		}
	}
}
