// Stand-in for the Unity engine's RectOffset (UnityEngine): left/right/top/bottom insets (GUI padding and margins).
using System;

namespace UnityEngine
{
}
