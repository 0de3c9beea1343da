/*
 * Builds a flat beam mesh of stacked quads and animates it as a wavy, sparking band. Init stores
 * the stripe count and size, builds the mesh once and caches the renderer. The two frame methods
 * move each row's edge vertices sideways from a stored rest copy, and the noise version may also
 * spawn pooled SpeedLine sparks around the renderer bounds. KeepBeamUpdated calls one of them
 * every step for a set duration, and SparkleDistanceInterpolation animates the distance new sparks
 * use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace lemon.flat
{
    public class QuadBeam : LemonObject
    {
    	private Mesh m_mesh;
        private int m_numStripes;
        private float m_quadSize;
    	private Vector3[] m_vertices;
    	/// <summary>
    	/// Rest positions that frames offset from, so displacements never accumulate between
    	/// frames; only AddOffset moves them.
    	/// </summary>
    	private Vector3[] m_verticesOriginal;
        
 	    private bool m_initialized;
        
        public float sparkDensity;
        public float sparksExtension;
        public Color sparkBackgroundColor;
        public float sparkSize = 1;
        public float sparkDistance = 0.2f;

        /// <summary>
        /// Progress at the last spark; the next one waits until progress has moved far enough from
        /// it in either direction.
        /// </summary>
        private float m_lastSparkProgress;

        private Renderer m_myRenderer;
        
        public Vector3[] vertices
		{
		    get
		    {
		        return m_vertices;
		    }
		    set
		    {
		        m_vertices = value;
		        m_mesh.vertices = m_vertices;
		    }
		}
        
		public static QuadBeam GenerateGameObject()
        {				
			GameObject go = new GameObject();
			
			UnityEngine.Object.Destroy(go.GetComponent<Collider>());
			
			go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
			QuadBeam b = go.AddComponent<QuadBeam>();
			// Reading material gives this renderer its own material instance, which SetColor later
			// recolours.
			go.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;
			return b;
        }
        
        public virtual void Init(int numStripes, float quadSize)
        {
            m_numStripes = numStripes;
            m_quadSize = quadSize;
            
            InitMesh();
            m_myRenderer = GetComponent<Renderer>();
        }
        
        private void InitMesh()
        {
            // A second Init updates the stripe count and size fields but keeps the mesh as first
            // built.
            if (m_initialized) { return; }
            m_initialized = true;

            MeshFilter meshFilter = GetComponent<MeshFilter>() as MeshFilter;
            if (meshFilter == null) 
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            // === VERTICES === 
            m_vertices = new Vector3[ (m_numStripes + 1) * 2 ];

            // TRIANGLES
            // 1 ---- 3
            // |      |
            // 0 ---- 2
            int[] triangles = new int[m_numStripes * 2 * 3];
            int index = 0;
            
            // Rows run bottom to top, with row k's left vertex at index 2k and its right vertex at
            // 2k+1. For 2 stripes and size 1, rows lie at y = -0.5, 0 and 0.5 with x at -0.5 and
            // 0.5. Each pass of the loop adds one row plus the two triangles joining it to the row
            // below.
            Vector3 top = new Vector3(-m_quadSize * 0.5f, -m_quadSize * 0.5f);
            Vector3 diff = Vector3.up * (1f/ m_numStripes) * m_quadSize;
            Vector3 horizontal = Vector3.right * m_quadSize;

            m_vertices[0] = top;
            m_vertices[1] = top + horizontal;

            top += diff;

            for (int offset = 2; offset < (m_numStripes + 1) * 2; offset += 2)
            {
                m_vertices[offset] = top;
                m_vertices[offset + 1] = top + horizontal;
                
                // For offset 2 these triangles are 2,1,0 and 2,3,1, covering one stripe.
                triangles[index++]=offset;
                triangles[index++]=offset-1;
                triangles[index++]=offset-2;
                
                triangles[index++]=offset;
                triangles[index++]=offset+1;
                triangles[index++]=offset-1;

                top += diff;
            }
            
            // === MESH ===
            m_mesh = meshFilter.mesh;
            m_mesh.Clear();
            m_mesh.vertices = m_vertices;
            
            m_verticesOriginal = new Vector3[m_vertices.Length];
            for (int i = 0; i < m_vertices.Length; i++)
            {
                m_verticesOriginal[i] = m_vertices[i];
            }

            m_mesh.triangles = triangles;
            
            Vector2[] uvs = new Vector2[m_mesh.vertices.Length];
            for(int i = 0; i < uvs.Length; i++)
            {
                // UVs copy the x, y positions, so they span -quadSize/2 to quadSize/2 rather than
                // 0 to 1.
                uvs[i] = new Vector2(m_vertices[i].x, m_vertices[i].y); // Value on that pos
            }

    		Vector3[] normals = new Vector3[m_mesh.vertices.Length];
    		for(int i=0;i<normals.Length;i++)
    		{
    			normals[i] = Vector3.forward;
    		}

			m_mesh.uv = uvs;
			m_mesh.normals = normals;


			m_mesh.RecalculateBounds();
        }
        
        public void SetSineFrame(float progress, float amplitude, float frequency)
        {
            //update vertices
            Vector3 dir = Vector3.right;
            // Only even indices are visited, so each pass handles a row's left and right vertex
            // together. The left vertex moves +x and the right -x by the same amount, so the band
            // narrows or widens symmetrically. For 2 stripes, progressDist is 0, 0.4 and 0.8; with
            // progress 0, frequency π and amplitude 0.1, the middle row's edges each move 0.095
            // inward.
            for(int i = 0; i < m_vertices.Length; i+=2)
            {
                float progressDist = (float)i / (m_vertices.Length-1);
                float sine = Mathf.Sin((progress + progressDist) * frequency) * amplitude;
        
                m_vertices[i] = m_verticesOriginal[i] + dir * sine;
                m_vertices[i+1] = m_verticesOriginal[i+1] - dir * sine;
            }
        
        	m_mesh.vertices = m_vertices;
        }
        
        public void SetSineFrameWithNoise(float progress, float amplitude, float frequency, float noiseProgress, float noiseStrength, float noiseSize)
        {
            //update vertices
            Vector3 dir = Vector3.right;
            for(int i = 0; i < m_vertices.Length; i+=2)
            {
                float progressDist = (float)i / (m_vertices.Length - 1);
                
                // The left edge samples noise offset by noiseSize * m_numStripes from where the
                // right edge samples, so the two edges wobble differently.
                float sine = (Mathf.Sin((progress + progressDist) * frequency) + Mathf.PerlinNoise(noiseProgress + noiseSize * (i + m_numStripes), noiseProgress) * noiseStrength) * amplitude;
        
                m_vertices[i] = m_verticesOriginal[i] + dir * sine;
                
                sine = (Mathf.Sin((progress + progressDist) * frequency) + Mathf.PerlinNoise(noiseProgress + noiseSize * i, noiseProgress) * noiseStrength) * amplitude;
                
                m_vertices[i+1] = m_verticesOriginal[i+1] - dir * sine;
            }
        
        	m_mesh.vertices = m_vertices;
        	
        if (sparkDensity > 0.0001f)
            {
                float progressFromLast = Mathf.Abs(progress - m_lastSparkProgress);

                // A spark needs progress to move by 0.01 + 5·(1 - density). Density 1 or more
                // gives 0.01 and density 0.5 gives 2.51, while density at or below 0.0001 spawns
                // nothing.
                if (progressFromLast > 0.01f + 5*(1-Mathf.Clamp01(sparkDensity)))
                {		
            		SpawnSparkle();
                    m_lastSparkProgress = progress;
                }
            }
        }

        private void SpawnSparkle()
        {
            // New spark
        	Bounds bounds = m_myRenderer.bounds;
        
        	// Only the horizontal range is widened by sparksExtension, so sparks can fall outside
        	// the bounds only to the sides. With extension 0.5, a third of them land outside and
        	// take the beam's colour.
        	Vector2 range = new Vector2(bounds.extents.x * (1 + sparksExtension), bounds.extents.y);

        	Vector3 pos = bounds.center + new Vector3(UnityEngine.Random.Range(-1f,1f) * range.x, UnityEngine.Random.Range(-1f,1f) * range.y);

        	// m_myRenderer is cached by Init, so sparks need Init first. sparkDistance is read
        	// only here, so changing it affects new sparks only.
        	SpeedLine line = InstancePoolManager<SpeedLine>.Get().GetInstance();
            line.transform.localScale = new Vector3(0.012f, 0, 1) * sparkSize;
            
        	line.Prepare(transform.up, sparkDistance, pos - Vector3.forward * 0.01f);
        	
        	if (bounds.Contains(pos))
        	{
        		line.color = sparkBackgroundColor;
            }
            else
            {
        		line.color = this.color;
            }
            
            line.Show().Execute();
        }
        
        public void AddOffset(Vector3 offset)
        {
        	// Shifting both arrays keeps the offset through later frame updates.
        	for (int i = 0; i < m_vertices.Length; i++)
        	{
        		m_verticesOriginal[i] += offset;
        		m_vertices[i] += offset;
        	}        	
        	
        	m_mesh.vertices = m_vertices;
        	m_mesh.RecalculateBounds();
        }
        
		public override void SetColor (Color color)
		{
			base.SetColor (color);
			
			this.GetComponent<Renderer>().material.color = color;
		} 
		
		
		#region keep beam updated
		
		public class KeepBeamUpdated : WaitAction
		{
			private QuadBeam m_target;
			private float m_speed;
			private float m_amplitude;
			private float m_frequency;
			private bool m_addNoise;
			private float m_noiseSpeed;
			private float m_noiseStrength;
			private float m_noiseSize;
			
			/// <summary>
			/// Leaves m_addNoise false, so Step uses the plain sine frame.
			/// </summary>
			public KeepBeamUpdated(QuadBeam target, float speed, float amplitude, float frequency, float duration) : base(duration)
			{
				m_target = target;
				m_speed = speed;
				m_amplitude = amplitude;
				m_frequency = frequency;
			}

			/// <summary>
			/// Takes noiseStrength before noiseSpeed.
			/// </summary>
			public KeepBeamUpdated(QuadBeam target, float speed, float amplitude, float frequency, float noiseStrength, float noiseSpeed, float noiseSize, float duration) : base(duration)
			{
				m_target = target;
				m_speed = speed;
				m_amplitude = amplitude;
				m_frequency = frequency;
				m_addNoise = true;
				m_noiseSpeed =  noiseSpeed;
				m_noiseStrength = noiseStrength;
				m_noiseSize = noiseSize;
			}
			
			protected override ActionStatus Step ()
			{
				// Phase comes from Time.time, so beams with equal speeds stay in step and
				// restarting the action does not reset the wave.
				if (m_addNoise)
				{
					m_target.SetSineFrameWithNoise(Time.time * this.m_speed, m_amplitude, m_frequency, Time.time * m_noiseSpeed, m_noiseStrength, m_noiseSize);
				}
				else
				{
					m_target.SetSineFrame(Time.time * this.m_speed, m_amplitude, m_frequency);
				}

				return base.Step ();
			}
		}
		
		
		#endregion
		
		#region Spark Distance Interpoaltion	

		/// <summary>
		/// Copies val into sparkDistance at start, on each step and at finish, so the field follows
		/// the interpolation throughout.
		/// </summary>
		public class SparkleDistanceInterpolation : FloatInterpolation
		{
			QuadBeam m_target;
					
			public SparkleDistanceInterpolation(QuadBeam target, float start, float end, float time, Ease style) : base(start, end, time, style)
			{
				m_target = target;
			}
			
			protected override void OnStart ()
			{
				base.OnStart ();	
				
				m_target.sparkDistance = val;
			}

			protected override ActionStatus Step ()
			{
				ActionStatus status = base.Step ();
				m_target.sparkDistance = val;
				return status;
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();

				m_target.sparkDistance = val;
			}
		}		

		#endregion
    }
}
