/*
 * Vibrates gamepads 0 to 3 together as a parallel list that builds its children at each start.
 */
using UnityEngine;

namespace lemon
{
	public class VibrateAllGamePads : ActionParallelList 
	{
		public VibrateRotor rotor;
		public float start;
		public float end;
		public float time;
		public Ease style;

		public VibrateAllGamePads(VibrateRotor rotor, float start, float end, float time, Ease style)
		{
			this.rotor = rotor;
			this.start = start;
			this.end = end;
			this.time = time;
			this.style = style;
			timeMode = TimeMode.Real;
		}

		protected override void OnStart ()
		{
			// Clearing first stops a restart from piling up duplicate children.
			Clear ();
			// One child per pad index from 0 to 3, each using the current public settings.
			for (int gamepadIndex = 0; gamepadIndex < 4; ++gamepadIndex) {
				Add(new GamePadVibrateAction (gamepadIndex, rotor, start, end, time, style));
			}
			base.OnStart ();
		}
	}

}
