/*
 * Runs an enumerator one MoveNext per step and stops once it is exhausted. Yielded values are
 * never read.
 */
using System.Collections;

namespace lemon
{
	public class CoroutineAction : Action 
	{
		public IEnumerator coroutine;

		public CoroutineAction( IEnumerator coroutine )
		{
			this.coroutine = coroutine;
		}

		protected override ActionStatus Step( )
		{
			return coroutine.MoveNext () ? ActionStatus.Started : ActionStatus.Stopped;
		}
	}
}
