/*
 * Pools update work and scratch mesh arrays for TrailTail objects. Awake registers the instance
 * reached through Get and builds everything. Trails join or leave a High or Low rate list through
 * TrailEnabled and TrailDisabled, and Update calls DoUpdate on every listed trail each frame.
 * RequestTemporaryArraysOfSize hands out preallocated arrays chosen by vertex count. Every caller
 * asking for that size gets the same instances, so the next such request can overwrite their
 * contents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
  public class TrailTailManager : MonoBehaviour
  {
    public enum UpdateRate
    {
      High,
      Low,
      Count
    }

    List<TrailTail>[] m_activeTrails;
    List<Vector3[]> m_verticesSharedArrays;
    List<Vector3[]> m_normalsSharedArrays;
    List<Color[]> m_colorsSharedArrays;
    List<Vector2[]> m_uvsSharedArrays;
    List<int[]> m_trianglesSharedArrays;
    int m_maxArraySize = 1024;
    int m_arraySizeStep = 2;

    static TrailTailManager ms_instance;


    public static TrailTailManager Get()
    {
      return ms_instance;
    }

    void Awake()
    {
      ms_instance = this;
      Init();
    }

    void Init()
    {
      int numRates = (int)UpdateRate.Count;
      m_activeTrails = new List<TrailTail>[numRates];
      for( int i = 0; i < numRates; i++ )
      {
        m_activeTrails[i] = new List<TrailTail>(128);
      }


      // 1024 / 2 gives 512 size classes; class i holds arrays for i * 2 vertices, from 0 up to
      // 1022.
      int numArrays = m_maxArraySize / m_arraySizeStep;
      m_verticesSharedArrays = new List<Vector3[]>(numArrays);
      m_normalsSharedArrays = new List<Vector3[]>(numArrays);
      m_colorsSharedArrays = new List<Color[]>(numArrays);
      m_uvsSharedArrays = new List<Vector2[]>(numArrays);
      m_trianglesSharedArrays = new List<int[]>(numArrays);

      var nearForward = Vector3.forward;
      for( int i = 0; i < numArrays; i++ )
      {
        int numVertex = i * m_arraySizeStep;
        m_verticesSharedArrays.Add(new Vector3[numVertex]);
        m_colorsSharedArrays.Add(new Color[numVertex]);
        m_uvsSharedArrays.Add(new Vector2[numVertex]);
        int triangleArraySize = GetTriangleArraySize(numVertex);
        m_trianglesSharedArrays.Add(new int[triangleArraySize]);

        m_normalsSharedArrays.Add(new Vector3[numVertex]);
        for( int j = 0; j < numVertex; j++ )
        {
          // Normals are filled with forward once here, so requesters get them ready-made.
          m_normalsSharedArrays[i][j] = nearForward;
        }
      }
    }

    int GetTriangleArraySize(int numVertices)
    {
      if( numVertices == 0 ) return 0;

      // Vertices come in pairs and the first pair only opens the strip: 10 vertices give 4
      // segments of two triangles each, so 24 indices.
      int numSegments = numVertices / 2 - 1; // -1 per an extra two vertex needed for the first segment
      int triangleArraySize = 3 * 2 * numSegments;

      return triangleArraySize;
    }


    public void TrailEnabled( TrailTail trailTail, UpdateRate updateRate )
    {
      m_activeTrails[(int)updateRate].Add(trailTail);
    }

    public void TrailDisabled( TrailTail trailTail, UpdateRate updateRate )
    {
      m_activeTrails[(int)updateRate].Remove(trailTail);
    }

    void Update()
    {
      List<TrailTail> activeFastTrails = this.m_activeTrails[(int)UpdateRate.High];
      UpdateTrailList(activeFastTrails, false);

      List<TrailTail> activeSlowTrails = this.m_activeTrails[(int)UpdateRate.Low];
      // Past 30 low-rate trails, half of them get a light update each frame.
      bool useLightUpdates = activeSlowTrails.Count > 30;
      UpdateTrailList(activeSlowTrails, useLightUpdates);
    }

    void UpdateTrailList( List<TrailTail> list, bool useLightUpdates )
    {

      float dt = Time.deltaTime;

      // Parity flips every frame, so the light flag alternates between even and odd indices and
      // each trail swaps between light and full updates; every trail still updates each frame.
      int parity = Time.frameCount % 2;
      int count = list.Count;
      for( int i = parity; i < count; i+=2 )
      {
        list[i].DoUpdate(dt, useLightUpdates);
      }

      for( int i = 1-parity; i < count; i+=2 )
      {
        list[i].DoUpdate(dt, false);
      }

    }

    public void RequestTemporaryArraysOfSize( int numVertices, out Vector3[] verticesArray, 
      out Vector3[]normalsArray, out Vector2[]uvsArray, out Color[] colorsArray, out int[] trianglesArray)
    {
      // Odd counts round down (7 vertices use the 6-vertex arrays), and numVertices must be below
      // 1024 or the list index is out of range.
      int sizeIndex = numVertices / m_arraySizeStep;
      verticesArray = m_verticesSharedArrays[sizeIndex];
      normalsArray = m_normalsSharedArrays[sizeIndex];
      uvsArray = m_uvsSharedArrays[sizeIndex];
      colorsArray = m_colorsSharedArrays[sizeIndex];
      trianglesArray = m_trianglesSharedArrays[sizeIndex];
    }
  }
}
