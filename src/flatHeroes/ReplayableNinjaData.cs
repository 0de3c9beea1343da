/*
 * Replay data for the ninja: a one-shot list of chosen paths that XmlSerializer skips in its live
 * form. BeforeSerializeIn copies the list into an array on a nested serializable object. After
 * loading, AfterSerializeOut rebuilds the list from that array. Clear and StartFromBeginning reset
 * the list and then defer to the base.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace flatHeroes
{
	public class ReplayableNinjaData : ReplayableEnemyData
	{
		// Not serializable
		[XmlIgnore]
		public ReplayKeyFrameListOneShot<DecidedPathKeyFrame>	m_decidedPathFrames;

		public ReplayableNinjaData()
		{
			m_decidedPathFrames = new ReplayKeyFrameListOneShot<DecidedPathKeyFrame>();
		}

		public override void Clear()
		{
			// Clear resets the path list first, then the base's data.
			m_decidedPathFrames.Clear();

			base.Clear();
		}

		public override void StartFromBeginning()
		{
			// StartFromBeginning rewinds the cursor, then the base's state.
			m_decidedPathFrames.StartFromBeginning();

			base.StartFromBeginning();
		}

		public override void BeforeSerializeIn()
		{
			serializableData = new SerializableReplayableNinjaData(this);
		}

		public override void AfterSerializeOut()
		{
			serializableData.FillInfo(this);
		}

		/// <summary>
		/// A recorded path: the waypoints the ninja chose, stamped with the time of the decision.
		/// </summary>
		[System.Serializable]
		public class DecidedPathKeyFrame : ReplayKeyFrame
		{
			public Vector2[]	m_path;

			public DecidedPathKeyFrame() { }
			protected DecidedPathKeyFrame(float time, Vector2[] path)
				: base(time)
			{
				this.m_path = path;
			}

			/// <summary>
			/// Each waypoint's z is dropped when it is converted to Vector2.
			/// </summary>
			public static DecidedPathKeyFrame Generate(float time, List<Vector3> path)
			{
				Vector2[] pathToVec2 = new Vector2[path.Count];
				for (int i = 0; i < path.Count; ++i)
				{
					pathToVec2[i] = path[i];
				}

				return new DecidedPathKeyFrame(time, pathToVec2);
			}

			/// <summary>
			/// A null frame means no path is due. Otherwise the waypoints are turned back into
			/// Vector3 with z = 0 and passed to the ninja as a new list.
			/// </summary>
			public static void Apply(Ninja target, DecidedPathKeyFrame keyFrame)
			{
				if (keyFrame != null)
				{
					int pathSize = keyFrame.m_path.Length;
					List<Vector3> pathAsList = new List<Vector3>(pathSize);
					for (int i = 0; i < pathSize; ++i)
					{
						pathAsList.Add(keyFrame.m_path[i]);
					}

					target.SetPath(pathAsList);
				}
			}
		}

		[System.Serializable]
		public class SerializableReplayableNinjaData : SerializableReplayableEnemyData
		{
			// Serializable
			// Data for keyframes
			public DecidedPathKeyFrame[] decidedPathFrames;

			public SerializableReplayableNinjaData() { }
			/// <summary>
			/// Copies the live list into an array for writing out.
			/// </summary>
			public SerializableReplayableNinjaData(ReplayableNinjaData replayData)
				: base(replayData)
			{
				// Create serializable data from replayData
				decidedPathFrames = replayData.m_decidedPathFrames.ToArray();
			}

			/// <summary>
			/// The `as` cast means data of another type fails with a null reference. Restoring does
			/// not rewind the cursor.
			/// </summary>
			public override void FillInfo(ReplayableEnemyData replayData)
			{
				ReplayableNinjaData info = replayData as ReplayableNinjaData;

				// Fill in replayData with info gotten from serializable data
				info.m_decidedPathFrames.FromArray(decidedPathFrames);

				base.FillInfo(replayData);
			}
		}
	}
}
