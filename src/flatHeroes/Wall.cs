/*
 * Wall is one side of a ScenarioArea: a kinematic, box-collided object with bounce and danger
 * components and a child rounded-quad model coloured for the player on its side. GenerateObject
 * adds the components and then calls Init, which depends on them. SetSize scales the object,
 * counter-scales the model and puts the size into the contour; SizeInterplation animates through
 * SetSize. Song is an abstract base that holds pitch, volume, loop state and audio sources for
 * subclasses that play them.
 */
using UnityEngine;
using lemon.flat;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class Wall : LemonObject
	{
		private ScenarioArea m_owner;
		public BouncyWall c_bouncyWall;
		public DangerObject c_dangerObject;
		public GameObject c_model;
		private QuadRoundedCornersContour m_quadrillateral;
		private BoxCollider m_collider;
		private int m_index;

		public static Wall GenerateObject(int index, ScenarioArea scenearioArea)
		{
			GameObject go = new GameObject("wall");
			Wall w = go.AddComponent<Wall>();
			// Init looks these components up, so they must exist before it is called.
			go.AddComponent<BoxCollider>();
			w.c_bouncyWall = go.AddComponent<BouncyWall>();
			w.c_dangerObject = go.AddComponent<DangerWall>();
			go.layer = LayerMask.NameToLayer("WallLayer");
			Rigidbody rigi = go.AddComponent<Rigidbody>();
			// Kinematic, so the body is not moved by physics but still takes part in collisions.
			rigi.isKinematic = true;
			rigi.mass = 1f;
			rigi.drag = 0f;
			rigi.angularDrag = 0.05f;
			w.Init (index, scenearioArea);
			return w;
		}

		public void Init(int index, ScenarioArea scenearioArea)
		{
			m_collider = this.GetComponent<BoxCollider> ();
			// In local units the box spans y from -0.5 to 15.5 (centre 7.5, size 16), with unit
			// width and depth before the wall's own scale.
			m_collider.size = new Vector3 (1f, 16f, 1f);
			m_collider.center = new Vector3 (0f, 7.5f, 0f);
			m_quadrillateral = new QuadRoundedCornersContour ();
			m_quadrillateral.width = 1f;
			m_quadrillateral.height = 1f;
			m_quadrillateral.cornerRadius = 0f;
			m_quadrillateral.cornerTopLeftRadius = StyleManager.scenarioRoundness;
			m_quadrillateral.numSegmentsPerCorner = 6;
			// Registered with StyleManager's shared list of scenario contours.
			StyleManager.Get().scenarioQuadrilaterals.Add(m_quadrillateral);
			Shape modelShape = Shape.GenerateGameObject ();
			modelShape.SetOutContour(m_quadrillateral);
			modelShape.transform.parent = transform;
			// Called after parenting so the model sits exactly on the wall.
			modelShape.transform.ResetLocal();
			modelShape.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;
			c_model = modelShape.gameObject;
			c_model.name = "Model";
			this.tag = "Wall";
			m_owner = scenearioArea;
			m_index = index;
			c_dangerObject.Init (m_index);
			if(TestSettings.Get().allowChangePaletteOnGame)
			{
				int player = PlayerManager.GetPlayerBySide(m_index);
				player+=m_owner.colorOffset;
				// The side's player is shifted by the area's colour offset and wrapped to four:
				// player 3 with offset 2 gives 1.
				player%=4;
				
				// The renderer is registered only when in-game palette changes are allowed, and
				// OnColorOffsetChanged updates it under the same setting.
				ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(c_model.GetComponent<Renderer>(), (Palette.ColorType)player);
			}
		}

		public void SetSize(Vector3 size)
		{
			transform.localScale = size;
			// A size of (10, 0.1, 2) gives the model (0.1, 10, 0.5), so its net scale stays one
			// and its shape comes from the contour width and height. No component may be zero.
			Vector3 scaleModel = new Vector3(1f/size.x, 1f/size.y, 1f/size.z); 
			c_model.transform.localScale = scaleModel;
			m_quadrillateral.width = size.x;
			m_quadrillateral.height = size.y;
			m_quadrillateral.cornerRadius = 0f;
			m_quadrillateral.cornerTopLeftRadius = StyleManager.scenarioRoundness;
		}

		public Vector3 GetSize()
		{
			return transform.localScale;
		}

		/// <summary>
		/// new hides an inherited parameterless SetColor; a call through a base-typed reference
		/// does not reach this method.
		/// </summary>
		public new void SetColor()
		{
			SetColor(StyleManager.currentPalette);
		}

		public void SetColor(Palette palette)
		{ 
			int player = PlayerManager.GetPlayerBySide(m_index);
			player+=m_owner.colorOffset;
			player%=4;
			// The same offset-and-wrap index as in Init picks the player's colour from the
			// palette.
			SetColor(palette.players[player]);
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			// The base call sets this object's colour; the model's material is coloured separately
			// because it is a distinct child renderer.
			c_model.GetComponent<Renderer>().material.color = color;
		}

		public override void ActivateRenderer (bool active)
		{
			base.ActivateRenderer (active);
			c_model.GetComponent<Renderer>().enabled = active;
		}

		public void OnColorOffsetChanged()
		{
			if(TestSettings.Get().allowChangePaletteOnGame)
			{
				int player = PlayerManager.GetPlayerBySide(m_index);
				player+=m_owner.colorOffset;
				player%=4;

				ChangeColorPaletteAction.Get().m_styleSwaper.ChangeColorToSwap(c_model.GetComponent<Renderer>(), (Palette.ColorType)player);
			}
		}

		public void OnPaletteChange()
		{
			ApplyPalette(StyleManager.currentPalette);
		}

		public void ApplyPalette(Palette palette)
		{
			SetColor(palette);
			c_dangerObject.OnPaletteChange();
		}

		public class SizeInterplation : Vector3Interpolation
		{
			public Wall target;
			public bool useCurrentValueAsStart;
			
			/// <summary>
			/// The start is read from the wall now and read again when the action starts, because
			/// useCurrentValueAsStart is set.
			/// </summary>
			public SizeInterplation(Wall target, Vector3 end, float time, Ease style) : base(target.GetSize(), end, time, style)
			{
				this.target = target;
				useCurrentValueAsStart = true;
			}
			
			/// <summary>
			/// The explicit start is kept, since useCurrentValueAsStart stays false.
			/// </summary>
			public SizeInterplation(Wall target, Vector3 start, Vector3 end, float time, Ease style) : base(start, end, time, style)
			{
				this.target = target;
			}
			
			public void Set(Transform target, Vector3 end, float time, Ease style)
			{
				Set(target.localScale, end, time, style);
			}
			
			protected override void OnStart ()
			{
				if(this.useCurrentValueAsStart)
				{
					// Re-reading here lets the animation continue from wherever the wall is when
					// it actually begins.
					m_start = target.GetSize();
				}
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish();
				// Applies the final value so the wall lands exactly on the end size.
				target.SetSize(val);
			}
			
			protected override ActionStatus Step ()
			{
				ActionStatus status = base.Step ();
				target.SetSize(val);
				return status;
			}
			
			public override Action GenerateInverse ()
			{
				Ease oppositeStyle = Easings.GetOpposite(m_ease);
				// The inverse swaps start and end and uses the opposite easing over the same time.
				SizeInterplation inverse = new SizeInterplation(target, m_end, m_start, GetTime(), oppositeStyle);
				inverse.useCurrentValueAsStart = useCurrentValueAsStart;
				inverse.CopyAttributes(this);
				return inverse;
			}
		}
	}

	[System.Serializable]
	public abstract class Song
	{
		[System.Serializable]
		public class SpectrumScale
		{
			public float a;
			public float b;
			public float c;
			public float d;
		}

		public string name = "unnamed song";
		public SpectrumScale spectrumScale;

		public float pitchFollowFactor = 8f;

		protected List<SoundSource2d> m_sources;

		private float m_pitch;
		public float pitch
		{
			get{return m_pitch;}
			// Setting pitch goes through virtual SetPitch, so subclasses can pass it on to their
			// sources.
			set{SetPitch(value);}
		}

		private float m_volume;
		public float volume
		{
			get{return m_volume;}
			set{SetVolume (value);}
		}

		private bool m_isPlaying;
		public bool isPlaying
		{
			get{return IsPlaying();}
		}

		private bool m_loop = false;
		public bool loop
		{
			get{return m_loop;}
			set
			{
				m_loop = value;
				// The flag is stored before SetLoop runs, so a subclass override already reads the
				// new value.
				SetLoop(m_loop);
			}
		}

		public void SetAudioSources(List<SoundSource2d> sources)
		{
			// The list is kept by reference; GetNumRequiredSources tells how many sources a
			// subclass needs.
			m_sources = sources;
		}

		public abstract int GetNumRequiredSources();
		public int numRepetitionTimes;

		public abstract void Play();
		public abstract void Pause();
		public abstract void Stop();
		public abstract bool IsPlaying ();
		public abstract void SetLoop(bool loop);

		public virtual void SetPitch(float pitch)
		{
			m_pitch = pitch;
		}
		
		public virtual void SetVolume(float volume)
		{
			m_volume = volume;
		}

		/// <summary>
		/// The default leaves samples untouched; subclasses that analyse audio override it.
		/// </summary>
		public virtual void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
		}
	}
}
