using UnityEngine;

namespace lemon
{
		/// <summary>
		/// After finishing or stopping, this keeps the first persitenceActions entries and drops
		/// the rest, in the same order.
		/// </summary>
		public class StackAction : ActionList
		{
			public int persitenceActions; 

			public StackAction() {}

			protected override void OnFinish ()
			{
				base.OnFinish ();				
				// Trims only when the list holds at least persitenceActions entries, so Get
				// is called only with indexes below Count().
				if (persitenceActions > 0 && persitenceActions <= Count())
				{
					Action[] preserved = new Action[persitenceActions];
					for (int i = 0; i < persitenceActions; ++i)
						preserved[i] = Get(i);
					
					Clear();
					
					for (int i = 0; i < persitenceActions; ++i)
						Add(preserved[i]);
				}
			}
			
			protected override void OnStop ()
			{
				base.OnStop ();
				// Trims only when the list holds at least persitenceActions entries. A value of
				// zero keeps the list as it is.
				if (persitenceActions > 0 && persitenceActions <= Count())
				{
					Action[] preserved = new Action[persitenceActions];
					for (int i = 0; i < persitenceActions; ++i)
						preserved[i] = Get(i);
					
					Clear();
					
					for (int i = 0; i < persitenceActions; ++i)
						Add(preserved[i]);
				}
			}			
		}	
}
