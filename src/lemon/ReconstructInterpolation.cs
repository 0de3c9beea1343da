using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
	/// <summary>
	/// Brings the pieces of a split object back together: each piece eases from where it is to the
	/// place its owner's Reconstruct puts it, starting after its own random delay in
	/// [minDelay, maxDelay]. Setting offset first moves the whole object to that world position,
	/// keeping the pieces where they are, so they gather there.
	/// </summary>
	public class ReconstructInterpolation : Action
	{
		protected Transform m_root;
		protected VoidDelegate m_reconstruct;
		protected System.Action<List<Transform>> m_addPieces;

		protected float m_minDelay;
		protected float m_maxDelay;
		protected float m_time;
		protected Ease m_ease;

		protected List<Transform> m_pieces = new List<Transform>();
		protected float[] m_delays;
		protected float[] m_durations;
		protected Vector3[] m_startPositions, m_endPositions, m_startScales, m_endScales;
		protected Quaternion[] m_startRotations, m_endRotations;

		bool m_hasOffset;
		Vector3 m_offset;

		public Vector3 offset
		{
			get { return m_offset; }
			set { m_offset = value; m_hasOffset = true; }
		}

		public ReconstructInterpolation(MeshSplitter splitter, float minDelay, float maxDelay, float time, Ease ease)
			: this(splitter.parent.transform, splitter.Reconstruct, minDelay, maxDelay, time, ease)
		{
			m_addPieces = pieces => AddPieces(pieces, splitter);
		}

		public ReconstructInterpolation(CirclePieced circlePieced, float minDelay, float maxDelay, float time, Ease ease)
			: this(circlePieced.transform, circlePieced.Reconstruct, minDelay, maxDelay, time, ease)
		{
			m_addPieces = pieces =>
			{
				for (int r = 0; r < circlePieced.numRings; r++)
					for (int i = 0; i < circlePieced.GetNumPieces(r); i++)
						pieces.Add(circlePieced.GetPiece(r, i).transform);

				if (circlePieced.trianglesSplitter != null)
					for (int i = 0; i < circlePieced.trianglesSplitter.Count; i++)
						AddPieces(pieces, circlePieced.trianglesSplitter[i]);
			};
		}

		public ReconstructInterpolation(SquarePieces squarePieces, float minDelay, float maxDelay, float time, Ease ease)
			: this(squarePieces.transform, squarePieces.Reconstruct, minDelay, maxDelay, time, ease)
		{
			m_addPieces = pieces =>
			{
				for (int r = 0; r < squarePieces.numRows; r++)
					for (int i = 0; i < squarePieces.GetNumPieces(r); i++)
						pieces.Add(squarePieces.GetPiece(r, i).transform);
			};
		}

		ReconstructInterpolation(Transform root, VoidDelegate reconstruct, float minDelay, float maxDelay, float time, Ease ease)
		{
			m_root = root;
			m_reconstruct = reconstruct;
			m_minDelay = minDelay;
			m_maxDelay = maxDelay;
			m_time = time;
			m_ease = ease;
		}

		static void AddPieces(List<Transform> pieces, MeshSplitter splitter)
		{
			for (int i = 0; i < splitter.numPieces; i++)
				pieces.Add(splitter.pieces[i].transform);
		}

		/// <summary>
		/// Reads where every piece is, lets the owner's Reconstruct show where it must end, and puts
		/// the pieces back where they were.
		/// </summary>
		protected override void OnStart()
		{
			m_pieces.Clear();
			m_addPieces(m_pieces);
			int count = m_pieces.Count;

			Vector3[] worldPositions = new Vector3[count];
			Quaternion[] worldRotations = new Quaternion[count];
			for (int i = 0; i < count; i++)
			{
				worldPositions[i] = m_pieces[i].position;
				worldRotations[i] = m_pieces[i].rotation;
			}

			if (m_hasOffset)
			{
				m_root.position = m_offset;
				for (int i = 0; i < count; i++)
				{
					m_pieces[i].position = worldPositions[i];
					m_pieces[i].rotation = worldRotations[i];
				}
			}

			m_delays = new float[count];
			m_durations = new float[count];
			m_startPositions = new Vector3[count];
			m_endPositions = new Vector3[count];
			m_startScales = new Vector3[count];
			m_endScales = new Vector3[count];
			m_startRotations = new Quaternion[count];
			m_endRotations = new Quaternion[count];

			for (int i = 0; i < count; i++)
			{
				m_startPositions[i] = m_pieces[i].localPosition;
				m_startRotations[i] = m_pieces[i].localRotation;
				m_startScales[i] = m_pieces[i].localScale;
			}

			m_reconstruct();
			StopPieces();

			for (int i = 0; i < count; i++)
			{
				Transform piece = m_pieces[i];
				m_durations[i] = GetDuration(Vector3.Distance(worldPositions[i], piece.position));
				m_delays[i] = Random.Range(m_minDelay, m_maxDelay);

				m_endPositions[i] = piece.localPosition;
				m_endRotations[i] = piece.localRotation;
				m_endScales[i] = piece.localScale;

				piece.localPosition = m_startPositions[i];
				piece.localRotation = m_startRotations[i];
				piece.localScale = m_startScales[i];
			}
		}

		protected override ActionStatus Step()
		{
			float activeTime = GetActiveTime();
			bool running = false;

			for (int i = 0; i < m_pieces.Count; i++)
			{
				float t = (activeTime - m_delays[i]) / m_durations[i];
				if (t < 1f)
					running = true;

				t = Mathf.Clamp01(t);
				float progress = Easings.InterpolateEase(m_ease, t);

				Transform piece = m_pieces[i];
				piece.localPosition = Vector3.LerpUnclamped(m_startPositions[i], m_endPositions[i], GetPositionProgress(t, progress));
				piece.localRotation = Quaternion.Lerp(m_startRotations[i], m_endRotations[i], progress);
				piece.localScale = Vector3.LerpUnclamped(m_startScales[i], m_endScales[i], progress);
			}

			return running ? ActionStatus.Started : ActionStatus.Stopped;
		}

		protected override void OnFinish()
		{
			m_reconstruct();
			StopPieces();
			base.OnFinish();
		}

		/// <summary>
		/// Time a piece takes to arrive from the given world distance.
		/// </summary>
		protected virtual float GetDuration(float distance)
		{
			return Mathf.Max(m_time, 0.01f);
		}

		/// <summary>
		/// Share of the way a piece has moved at normalised time t, given the eased progress.
		/// </summary>
		protected virtual float GetPositionProgress(float t, float easedProgress)
		{
			return easedProgress;
		}

		void StopPieces()
		{
			for (int i = 0; i < m_pieces.Count; i++)
			{
				Rigidbody body = m_pieces[i].GetComponent<Rigidbody>();
				if (body != null)
				{
					body.velocity = Vector3.zero;
					body.angularVelocity = Vector3.zero;
				}
			}
		}
	}

	/// <summary>
	/// Reconstruction where every piece is pulled to its place with a constant acceleration of
	/// strength units per second squared, so far pieces take longer; rotation and scale follow the
	/// ease over each piece's own travel time.
	/// </summary>
	public class ReconstructByAttraction : ReconstructInterpolation
	{
		protected float m_strength;

		public ReconstructByAttraction(CirclePieced circlePieced, float minDelay, float maxDelay, float strength, Ease ease)
			: base(circlePieced, minDelay, maxDelay, 0f, ease)
		{
			m_strength = strength;
		}

		protected override float GetDuration(float distance)
		{
			return Mathf.Max(Mathf.Sqrt(2f * distance / m_strength), 0.01f);
		}

		protected override float GetPositionProgress(float t, float easedProgress)
		{
			return t * t;
		}
	}
}
