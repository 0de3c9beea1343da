/*
 * Sets the contract for objects that record replay data of type T through a ReplayManager and
 * later play it back.
 */
using UnityEngine;

namespace flatHeroes
{
	public interface ReplayableObject<T> where T : ReplayData
	{
		void StartRecording(ReplayManager replayManager);
		T GetRecordedData();
		void StartReplaying(ReplayManager replayManager, T replayData);
		void StopRecording();
		void StopReplaying();
	}
}
