// Stand-in for the Unity engine's AnimationCurve (UnityEngine): the files only hold curves in fields; plain.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		public AnimationCurve() { }
	}
}
