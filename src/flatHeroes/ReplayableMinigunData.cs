/*
 * Replay data for a minigun's sub squares, holding one progress list of multi-target keyframes
 * that XmlSerializer skips in its live form. Each keyframe stores parallel arrays indexed by sub
 * square. BeforeSerializeIn snapshots the list into a nested serializable array. After loading,
 * AfterSerializeOut restores the list from that array, and Clear and StartFromBeginning reset it
 * before the base.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace flatHeroes
{
	public class ReplayableMinigunData : ReplayableEnemyData
	{
		// Not serializable
		[XmlIgnore]
		public ReplayKeyFrameListProgress<SubEnemiesTransformKeyFrame> m_subEnemyTransforms;

		public ReplayableMinigunData()
		{
			m_subEnemyTransforms = new ReplayKeyFrameListProgress<SubEnemiesTransformKeyFrame>();
		}

		public override void Clear()
		{
			// Clear resets the sub-square list first, then the base's data.
			m_subEnemyTransforms.Clear();

			base.Clear();
		}

		public override void StartFromBeginning()
		{
			// StartFromBeginning rewinds the cursor, then the base's state.
			m_subEnemyTransforms.StartFromBeginning();

			base.StartFromBeginning();
		}

		public override void BeforeSerializeIn()
		{
			serializableData = new SerializableReplayableMinigunData(this);
		}

		public override void AfterSerializeOut()
		{
			serializableData.FillInfo(this);
		}

		/// <summary>
		/// The three arrays are parallel: index i describes the sub square at index i when sampled.
		/// </summary>
		[System.Serializable]
		public class SubEnemiesTransformKeyFrame : ReplayKeyFrame
		{
			public Vector2[]	m_positions;
			public Vector2[]	m_velocities;
			public float[]		m_rotationsZ;

			public SubEnemiesTransformKeyFrame() { }
			/// <summary>
			/// Stores local position, world z rotation and Rigidbody velocity, so every target must
			/// carry a Rigidbody.
			/// </summary>
			protected SubEnemiesTransformKeyFrame(float time, List<Transform> targets)
				: base(time)
			{
				int targetsSize = targets.Count;
				m_positions = new Vector2[targetsSize];
				m_velocities = new Vector2[targetsSize];
				m_rotationsZ = new float[targetsSize];
				for (int i = 0; i < targets.Count; ++i)
				{
					m_positions[i] = targets[i].localPosition;
					m_velocities[i] = targets[i].GetComponent<Rigidbody>().velocity;
					m_rotationsZ[i] = targets[i].rotation.eulerAngles.z;
				}
			}

			/// <summary>
			/// A null sub-square array gives a frame whose arrays stay null; Apply treats such a
			/// frame as carrying no data.
			/// </summary>
			public static SubEnemiesTransformKeyFrame GenerateKeyFrameFor(float time, MinigunSquared minigun)
			{
				MinigunSubSquare[] subSquares = minigun.GetSubSquares();
				if (subSquares != null)
				{
					List<Transform> targets = new List<Transform>(subSquares.Length);
					for (int i = 0; i < subSquares.Length; ++i)
					{
						targets.Add(subSquares[i].transform);
					}

					return new SubEnemiesTransformKeyFrame(time, targets);
				}

				return new SubEnemiesTransformKeyFrame();
			}

			/// <summary>
			/// Nothing is applied if the progress is null or the from frame has no data. If only
			/// the to frame is empty, the from frame stands in for it. Position and velocity are
			/// blended linearly, and rotation takes the short way round.
			/// </summary>
			public static void Apply(MinigunSquared target, ReplayKeyFrameProgress<SubEnemiesTransformKeyFrame> keyFrameProgress)
			{
				if (keyFrameProgress != null && keyFrameProgress.keyframeFrom.m_positions != null)
				{
					int targetSize = keyFrameProgress.keyframeFrom.m_positions.Length;
					MinigunSubSquare[] subSquares = target.GetSubSquares();
					SubEnemiesTransformKeyFrame toFrame = keyFrameProgress.keyframeTo.m_positions != null ? keyFrameProgress.keyframeTo : keyFrameProgress.keyframeFrom;
					// For example, 4 stored positions in the from frame and 3 in the to frame give
					// 3; with 5 current sub squares, only indexes 0 to 2 are set.
					targetSize = Mathf.Min(targetSize, toFrame.m_positions.Length);
					// Only indexes shared by the current sub squares and both stored frames are applied.
					for (int i = 0; i < subSquares.Length && i < targetSize; ++i)
					{
						Transform currTarget = subSquares[i].transform;
						Vector3 currentPos = keyFrameProgress.keyframeFrom.m_positions[i];
						Vector3 nextPos = toFrame.m_positions[i];
						currTarget.localPosition = Vector3.Lerp(currentPos, nextPos, keyFrameProgress.progress);

						currTarget.rotation = Quaternion.Lerp(
							Quaternion.Euler(Vector3.forward * keyFrameProgress.keyframeFrom.m_rotationsZ[i]),
							Quaternion.Euler(Vector3.forward * toFrame.m_rotationsZ[i]),
							keyFrameProgress.progress	);

						Vector3 currentVelocity = keyFrameProgress.keyframeFrom.m_velocities[i];
						Vector3 nextVelocity = toFrame.m_velocities[i];
						// Velocity is set as well as position, so the physics continues from the
						// replayed motion.
						subSquares[i].GetComponent<Rigidbody>().velocity = Vector3.Lerp(currentVelocity, nextVelocity, keyFrameProgress.progress);
					}		
				}
			}
		}

		[System.Serializable]
		public class SerializableReplayableMinigunData : SerializableReplayableEnemyData
		{
			// Serializable
			// Data for keyframes
			public SubEnemiesTransformKeyFrame[] subEnemiesTransformFrames;

			public SerializableReplayableMinigunData() { }
			/// <summary>
			/// Copies the live list into an array for writing out.
			/// </summary>
			public SerializableReplayableMinigunData(ReplayableMinigunData replayData)
				: base(replayData)
			{
				// Create serializable data from replayData
				subEnemiesTransformFrames = replayData.m_subEnemyTransforms.ToArray();
			}

			/// <summary>
			/// The `as` cast means data of another type fails with a null reference. Restoring does
			/// not rewind the cursor.
			/// </summary>
			public override void FillInfo(ReplayableEnemyData replayData)
			{
				ReplayableMinigunData info = replayData as ReplayableMinigunData;

				// Fill in replayData with info gotten from serializable data
				info.m_subEnemyTransforms.FromArray(subEnemiesTransformFrames);

				base.FillInfo(replayData);
			}
		}
	}
}
