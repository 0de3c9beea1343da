/*
 * Shows a row of media icons, each paired with a text label holding a handle built from a product
 * name. GenearateGameObject creates one label and one icon per Media name, loading each icon from
 * "lemon/<Name>Icon". It then calls Init, which lays the pairs out and queues their fade-in and
 * fade-out steps in m_show and m_hide. Setting productName rewrites the label texts, so it only
 * works once the labels exist.
 */
using UnityEngine;
using lemon;

namespace lemon.flat
{
	public class SocialMediaInfo : LemonObject
	{
		[System.Flags]
		private enum Media
		{
			/// <summary>
			/// The values double as array indices, so their order must match the order of GetNames
			/// and of the arrays built from it.
			/// </summary>
			Twitter,
			Facebook,
		}

		public string m_productName = string.Empty;
		public string productName 
		{ 
			set 
			{ 
				GenerateTexts(value); 
			}
		}

		private graphic.TextureFrame[] m_icons;
		private TextObject[] m_text;
		private int m_numIcons;

		public static SocialMediaInfo GenearateGameObject()
		{
			GameObject parentGO = new GameObject("Social Media Info");
			SocialMediaInfo directionObject = parentGO.AddComponent<SocialMediaInfo>();
			string[] names = System.Enum.GetNames(typeof(Media));
			int numMedia = names.Length;
			//generate texts
			directionObject.m_text = new TextObject[numMedia];
			directionObject.m_icons = new graphic.TextureFrame[numMedia];

			for(int i = 0; i < numMedia; ++i)
			{
				TextObject text = TextObject.GenerateObject(FontType.OpenSansRegular);
				text.transform.SetParentAndReset(parentGO.transform);
				text.transform.localScale = Vector3.one * 0.14f;
				graphic.TextureFrame icon = graphic.TextureFrame.GenerateGameObject("lemon/" + names[i] + "Icon");
				icon.transform.SetParentAndReset(parentGO.transform);;
				directionObject.m_text[i] = text;
				directionObject.m_icons[i] = icon;
			}

			directionObject.Init();

			return directionObject;
		}

		protected void Init()
		{
			m_numIcons = System.Enum.GetNames(typeof(Media)).Length;

			float columnDelay = 0.1f;
			float rowDelay = 0.4f;
			float curDelay = 0f;
			// Each label sits 0.7 right of its icon and 0.066 up, and each pair sits 13 units
			// right of the one before.
			Vector3 iconOffset = new Vector3(0.7f, 0.066f, 0f);
			Vector3 increment = Vector3.right * 13f;
			Vector3 curPosition = Vector3.zero;

			for(int i = 0; i < m_numIcons; ++i)
			{
				m_icons[i].transform.localPosition = curPosition;
				m_text[i].textMesh.anchor = TextAnchor.MiddleLeft;
				m_text[i].transform.localPosition = curPosition + iconOffset;
				m_icons[i].GenerateFadeMovementShow3(0.4f, 0.4f, Ease.OutQuad, Ease.OutQuad, Vector3.up * 0.4f);
				// Icons start fully transparent, so nothing shows before the fade-in.
				m_icons[i].color = new Color(0f, 0f, 0f, 0f);
				m_text[i].GenerateFadeMovementShow3(0.4f, 0.4f, Ease.OutQuad, Ease.OutQuad, Vector3.right * 0.4f);

				lemon.Action iconDelayedShow = m_icons[i].Show();
				m_show.AddWithDelay(iconDelayedShow, curDelay);
				lemon.Action textDelayedShow = m_text[i].Show();
				// Entry i's icon starts at 0.4 * i s and its text 0.1 s later: icon 0 at 0, text 0
				// at 0.1, icon 1 at 0.4, text 1 at 0.5.
				m_show.AddWithDelay(textDelayedShow, curDelay + columnDelay);

				// Hide steps carry no delay, unlike the staggered show.
				m_hide.Add(m_icons[i].Hide());
				m_hide.Add(m_text[i].Hide());

				curPosition += increment;

				curDelay += rowDelay;	
			}
		}

		private void GenerateTexts(string productName)
		{
			m_productName = productName;
			// For a product name "X", the Facebook label reads "/XGame" and the Twitter label
			// reads "@X".
			m_text[(int)Media.Facebook].text = "/" + m_productName + "Game";
			m_text[(int)Media.Twitter].text = "@" + m_productName;
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			// m_numIcons is only set in Init, so before Init this loop runs zero times.
			for(int i = 0; i < m_numIcons; ++i)
			{
				m_icons[i].SetOpaqueColor(color);
				m_text[i].SetOpaqueColor(color);
			}
		}

		private void Update()
		{
		}
	}
}
