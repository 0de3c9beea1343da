/*
 * Builds an animated icon out of Unity quads: a yellow body with dark bits, in one of two layouts
 * picked by Version. GenerateGameObject creates the host object and calls Init. Init builds the
 * quads for the chosen version, then calls UpdateAnimations to fill m_show with the reveal
 * sequence, and Show hands back that prebuilt action. Init must run before Show, because the
 * animations hold references to the quads it creates. v0 scatters nine bits over a diamond body,
 * while v1 lines three bits up inside the body and flips them into place one after another.
 */
using UnityEngine;
using lemon;

public class EldeViaIcon : LemonObject
{
	/// <summary>
	/// Set by Init; UpdateAnimations switches on it, so it has to match the quads that were built.
	/// </summary>
	public Version version;
	
	public enum Version
	{
		v0,
		v1
	}

	private Color32 bodyColor = new Color32(0xF1,0xF3,0x44,0xFF);
	private Color32 bitsColor = new Color32(0x0F,0x0F,0x0F,0xFF);

	private GameObject m_body;
	private GameObject[] m_bites;

	private GameObject m_bodyParent;

	/// <summary>
	/// Length of the v0 bit array; it must not exceed the nine entries in Init's v0 position table.
	/// </summary>
	private int numMoles = 9;
	private float bitSize = 0.05f;

	private float appearBodyTime = 0.6f;
	private float appearBitTime = 0.3f;
	
	/// <summary>
	/// Length of the v1 bit array; UpdateAnimations reads m_bites[0] to m_bites[2] directly, so
	/// this must stay at least 3.
	/// </summary>
	private int numBits = 3;

	public static EldeViaIcon GenerateGameObject(Version version)
	{
		GameObject newGameObject = new GameObject();
		EldeViaIcon icon = newGameObject.AddComponent<EldeViaIcon>();
		icon.Init(version);
		return icon;
	}

	public void Init(Version version)
	{
		this.version = version;
		switch(version)
		{
			case Version.v0:
			{
				bitSize = 0.05f;
				// v0 bits are placed with transform.position, so these are world-space positions,
				// all at z -0.01.
				Vector3[] bitspositions = new Vector3[9];
			bitspositions[0] = new Vector3(-0.02201945f,0.4152053f,-0.01f);
			bitspositions[1] = new Vector3(0.08343548f,0.1964756f,-0.01f);
			bitspositions[2] = new Vector3(-0.2643903f,0.1206179f,-0.01f);
			bitspositions[3] = new Vector3(0.3208538f,0.04027898f,-0.01f);
			bitspositions[4] = new Vector3(0.02095701f,0.07464209f,-0.01f);
			bitspositions[5] = new Vector3(-0.3882766f,-0.05968728f,-0.01f);
			bitspositions[6] = new Vector3(0.1896494f,-0.2158833f,-0.01f);
			bitspositions[7] = new Vector3(-0.1429909f,-0.2361411f,-0.01f);
			bitspositions[8] = new Vector3(-0.01340646f,-0.5189039f,-0.01f);

				m_bodyParent = new GameObject();
				m_bodyParent.name = "lemonBodyParent";
				m_bodyParent.transform.parent = this.transform;
				m_bodyParent.transform.localScale = Vector3.zero;
	
				m_body = GameObject.CreatePrimitive(PrimitiveType.Quad);
				m_body.name = "lemonBody";
				m_body.transform.parent = m_bodyParent.transform;
				// Turning the quad 45 degrees makes the body read as a diamond, and the parent
				// scale then narrows it to 0.9 width.
				m_body.transform.Rotate(new Vector3(0f,0f,45f));
				m_bodyParent.transform.localScale = new Vector3(0.9f,1f,1f);
				
				Renderer body_renderer = m_body.GetComponent<Renderer>();
				body_renderer.material.shader = ShaderUtils.diffuse;
				body_renderer.material.color = bodyColor;
			
				m_bites = new GameObject[numMoles];
				for(int i = 0; i < numMoles; ++i)
				{
					m_bites[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
					m_bites[i].name = "bit" + i;
					m_bites[i].transform.parent = this.transform;
					m_bites[i].transform.position = bitspositions[i];
					// Bits start at zero scale and stay invisible until the v0 show scales each
					// one up to bitSize.
					m_bites[i].transform.localScale = Vector3.zero;
					
					Renderer bit_renderer = m_bites[i].GetComponent<Renderer>();
					bit_renderer.material.shader = ShaderUtils.diffuse;
					bit_renderer.material.color = bitsColor;
				}
			}
			break;
			case Version.v1:
			{
				bitSize = 0.12f;
				appearBitTime = 0.2f;
				m_body = GameObject.CreatePrimitive(PrimitiveType.Quad);
				m_body.name = "lemonBody";
				m_body.transform.parent = this.transform;
				// In v1 the body starts at zero scale and the bits are its children, so they stay
				// hidden until the show grows the body.
				m_body.transform.localScale = Vector3.zero;
				
				Renderer body_renderer = m_body.GetComponent<Renderer>();
				body_renderer.material.shader = ShaderUtils.diffuse;
				body_renderer.material.color = bodyColor;
			
				m_bites = new GameObject[numBits];

				// Bits sit in a row in the body's local space at x = -0.36, -0.18 and 0.0, y
				// -0.36; the small negative z keeps them in front of the body.
				Vector3 bitPosition = new Vector3(-0.36f,-0.36f,-0.002f);
				Vector3 positionIncrement = new Vector3(0.18f,0f,0f);
				for(int i = 0; i < numBits; ++i)
				{
					m_bites[i] = GameObject.CreatePrimitive(PrimitiveType.Quad);
					m_bites[i].name = "bit" + i;
					m_bites[i].transform.parent = m_body.transform;
					m_bites[i].transform.localPosition = bitPosition;
					m_bites[i].transform.localScale = Vector3.zero;
					m_bites[i].transform.localScale = Vector3.one * bitSize;
					m_bites[i].transform.rotation = Quaternion.Euler(0f,180f,0f);
					Renderer bit_renderer = m_bites[i].GetComponent<Renderer>();
					bit_renderer.material.shader = ShaderUtils.diffuse;
					bit_renderer.material.color = bitsColor;
					bitPosition += positionIncrement;
				}
			}
			break;
		}

		UpdateAnimations();
	}

	private void UpdateAnimations()
	{
		// Clearing first keeps a repeated call from stacking a second copy of the sequence.
		m_show.Clear();
		switch(version)
		{
			case Version.v0:
			{
				//show
				ActionParallelList bitsActionList = new ActionParallelList();
				for(int i = 0; i < numMoles; ++i)
				{
					Action bitAction = new ScaleInterpolation(m_bites[i].transform, 0f, bitSize, appearBitTime, Ease.OutBackLight);
					// Bit i waits i * 0.05 s, so the ninth bit (i = 8) starts 0.4 s after the
					// first.
					bitsActionList.Add(new DelayedAction(bitAction, ((float)i) * 0.05f));
				}

				m_show.Add(new ActivateGameObject(gameObject, true));

					m_show.Add(new ScaleInterpolation(m_body.transform, 0f, 1f, appearBodyTime, Ease.OutBack));

				// The whole bit wave is held back by 0.75 of the body time: 0.6 * 0.75 = 0.45 s.
				m_show.Add(new DelayedAction(bitsActionList, appearBodyTime * 0.75f));
				//end show
			}
			break;

			case Version.v1:
			{
				ActionParallelList bitActions = new ActionParallelList();
				float delay = 0f;
				// Each bit turns from 180 degrees back to zero over appearBitTime (0.2 s in v1);
				// the first two turn about X and the third about Y.
				Action bitAction = new RotationInterpolation(m_bites[0].transform, Vector3.right * 180f, Vector3.zero, appearBitTime, Ease.OutSin);
				// delay grows by appearBitTime and is scaled by 0.9, giving starts at 0, 0.18 and
				// 0.36 s, so each flip overlaps the end of the one before.
				bitActions.Add(new DelayedAction(bitAction, delay * 0.9f));
				delay += appearBitTime;
				bitAction = new RotationInterpolation(m_bites[1].transform, Vector3.right * 180f, Vector3.zero, appearBitTime, Ease.OutSin);
				bitActions.Add(new DelayedAction(bitAction, delay * 0.9f));
				delay += appearBitTime;
				bitAction = new RotationInterpolation(m_bites[2].transform, Vector3.up * 180f, Vector3.zero, appearBitTime, Ease.OutSin);
				bitActions.Add(new DelayedAction(bitAction, delay * 0.9f));
				delay += appearBitTime;

				m_show.Add(new ActivateGameObject(gameObject, true));
				m_show.Add(new flatHeroes.SoundLibrary.PlaySoundActionDeprecated(flatHeroes.SoundLibrary.EffectList.EldeViaIcon));
				m_show.Add(new ScaleInterpolation(m_body.transform, 0f, 1f, appearBodyTime, Ease.OutBack));
				// The flips wait 0.6 * 0.8 = 0.48 s, while the body is still growing.
				m_show.Add(new DelayedAction(bitActions, appearBodyTime * 0.8f));
				//end show
			}
			break;
		}
	}

	public override Action Show()
	{
		// Returns the same prebuilt action on every call rather than a new one.
		return m_show;
	}
}
