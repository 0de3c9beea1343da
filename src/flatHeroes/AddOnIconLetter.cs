/*
 * Adds a text letter centred on the base circle. The text is created fully transparent before
 * base.Init builds the circle. Afterwards, a fade-in and a fade-out colour interpolation are
 * appended to the show and hide lists, after the circle's own actions. SetColor retints both the
 * circle and the letter and moves the fade endpoints to the new colour.
 */
using UnityEngine;
using lemon;
using lemon.runtime;
using lemon.flat;

namespace flatHeroes{
	public class AddOnIconLetter : AddOnIcon{
		
		private TextMesh m_text;
		
		private TextMeshColorInterpolation m_appearIcon;
		private TextMeshColorInterpolation m_disappearIcon;
		
		public AddOnIconLetter(){}
		
		public static AddOnIconLetter GenerateObject(string letter){
			GameObject node = new GameObject("AddOnIconLetter");
			AddOnIconLetter icon = node.AddComponent<AddOnIconLetter>();
			icon.Init(letter);
			return icon;
		}
		
		public virtual void Init(string letter){
			TextMesh prefab = StyleManager.useComicSansWithoutControl ? GamePrefabs.Get().textMeshComicSans : GamePrefabs.Get().textMeshCorbetRegular;
			m_text = Object.Instantiate(prefab);
			m_text.transform.parent = transform;
			m_text.transform.localPosition = Vector3.zero;
			// The 0.04 scale works with the 150 font size to fit the letter inside the unit-size
			// circle.
			m_text.transform.localScale = Vector3.one*0.04f;
			m_text.text = letter;
			// Alpha 0 at start, so m_appearIcon fades the letter in rather than popping it.
			m_text.color = new Color(0,0,0,0);
			m_text.fontSize = 150;
			
			base.Init();
			
			// The black targets set here are replaced whenever SetColor runs.
			m_appearIcon = new TextMeshColorInterpolation(m_text, Color.black, 0.2f, Ease.InQuartic);
			m_disappearIcon = new TextMeshColorInterpolation(m_text, new Color(0,0,0,0), 0.5f, Ease.InQuartic);
			
			m_show.Add(m_appearIcon);
			m_hide.Add(m_disappearIcon);
			
			ChangeColorPaletteAction.Get().AddText(m_text);
		}
		
		public void SetLetter(string letter){
			m_text.text = letter;
		}
		
		public override void SetColor(Color color){
			base.SetColor(color);
			// Keeps the letter's current alpha, so a letter that is hidden or halfway through a
			// fade is not forced to full opacity by a colour change.
			Color newAlphaColor = new Color(color.r, color.g, color.b, m_text.color.a);
			Color clearColor = new Color(color.r, color.g, color.b, 0);
			m_text.color = newAlphaColor;
			// Both fades now run between the new colour at alpha 0 and the passed colour, so later
			// shows and hides use the new tint.
			m_appearIcon.Set(clearColor, color);
			m_disappearIcon.Set(color, clearColor);
		}
	}
}
