// Stand-in for the Unity engine's LayerMask (UnityEngine): Unity's built-in layers and the project's own layers
// (the names its code asks for, numbered from 8 as a project's layer settings would hold them).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] ms_names = new string[32];
		static LayerMask()
		{
			string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
				"Player", "Enemy", "WallLayer", "PlatformLayer", "EnemyCollidesWithEnemies", "Bullet", "BulletIgnoreCollision",
				"DeflectBullets", "EditorItem", "SnakeBodyCollider", "Goals" };
			names.CopyTo(ms_names, 0);
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++) if (ms_names[i] != null && ms_names[i] == layerName) return i;
			return -1;
		}
	}
}
