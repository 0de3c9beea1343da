/*
 * Lays out trailer captions word by word. A measuring text, "dummy_text", mirrors the sentence
 * built so far, and its rendered width places each next word to its right. SetStartSentence must
 * run first to create or reuse that text, and CopyTextPropertiesAndSetPosition then places and
 * appends each word. Created texts are stored by key for GetText.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes {
	public partial class Trailer : ActionList {

		partial class BiggerTrailer : ActionParallelList {
			struct TextInfo {
				public string text;
				public Vector3 textPosition;
				public Vector3 textScale;
				public Vector3 inDir;
				public float showDelay;
			}
			/// <summary>
			/// When finished, co-op wave shields switch to auto-hide.
			/// </summary>
			protected override void OnFinish() {
				Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
				base.OnStop();
			}
		}

		class SetLogoMode : Action {
			readonly TestSettings.LogoMode m_logoMode;
			public SetLogoMode(TestSettings.LogoMode logoMode) {
				m_logoMode = logoMode;
			}
		    /// <summary>
		    /// Writes the mode into the shared settings and has them apply it before the base step
		    /// returns the status.
		    /// </summary>
		    protected override ActionStatus Step() {
		        TestSettings.Get().logoMode = m_logoMode;
		        TestSettings.Get().CheckLogoMode();
		        return base.Step();
		    }
		}

	}

	public class TrailerBase : ActionParallelList {
		/// <summary>
		/// Stays null until SetStartSentence, so positioning a word before that call fails.
		/// </summary>
		TextObject dummySizeText;
		Dictionary<string, TextObject> m_textObjects = new Dictionary<string, TextObject>();

		protected TextObject CreateText(string name, FontType font) {
			return CreateText(name, name, font);
		}

		protected TextObject CreateText(string name, string key, FontType font) {
			TextObject text = TextObject.GenerateObject(font);
			text.name = key;
			text.text = name;
			text.textMesh.alignment = TextAlignment.Center;
			text.textMesh.anchor = TextAnchor.MiddleLeft;
			text.SetOpaqueColor(StyleManager.currentPalette.special);
			text.transform.localScale = Vector3.one * 0.12f;
			text.transform.position = Vector3.zero;
			// A repeated key replaces the stored reference but does not destroy the older object.
			m_textObjects[key] = text;

			return text;
		}

		protected void SetStartSentence(TextObject textObject) {
			// The measuring text is rebuilt only when the font differs, because its width depends
			// on the font.
			if (dummySizeText == null || textObject.font != dummySizeText.font)
			{
				if (dummySizeText != null)
				{
					GameObject.Destroy(dummySizeText.gameObject);
					m_textObjects.Remove("dummy_text");
				}
				dummySizeText = CreateText(textObject.text, "dummy_text", textObject.font);
			}
			else
			{
				dummySizeText.text = textObject.text;
			}
			
			CopyTextProperties(textObject, dummySizeText);
			// The trailing space makes the next word start after a gap.
			dummySizeText.text += " ";
            
			dummySizeText.transform.Copy(textObject.transform, true);
		}

		protected void CopyTextPropertiesAndSetPosition(TextObject textReference, TextObject target) {
            CopyTextProperties(textReference, target);
			float dummyX = dummySizeText.GetComponent<Renderer>().bounds.size.x;
			float dummyParentXScale = dummySizeText.transform.parent != null ? dummySizeText.transform.parent.lossyScale.x : 1;
			// Converts world width to local units, e.g. width 2.4 under a parent scaled 0.5 gives
			// an offset of 4.8.
			float x = dummyX / dummyParentXScale;
            target.transform.localPosition = dummySizeText.transform.localPosition + new Vector3(x, 0f, 0f);
            dummySizeText.text += target.text + " ";
        }

        protected void CopyTextProperties(TextObject textReference, TextObject target) {
        	target.transform.parent = textReference.transform.parent;
        	target.textMesh.anchor = textReference.textMesh.anchor;
        	target.textMesh.fontSize = textReference.textMesh.fontSize;
        	target.transform.localScale = textReference.transform.localScale;
        }

        protected TextObject GetText(string name) {
        	// An unknown name throws KeyNotFoundException.
        	TextObject t = m_textObjects[name];
        	return t;
        }
	}
}
