/*
 * Builds an action list that animates the global background vignette intensity shader value from
 * 0.5 up to max and back to 0.5, splitting the given time 30/70.
 */
using UnityEngine;

using lemon;

namespace flatHeroes
{
	public class BackgroundVignetteExplosion : ActionList
	{
		public BackgroundVignetteExplosion (float time, float max)
		{
			float explosionTimeMissing = 0.3f;
			// With time 1.0 the rise takes 0.3 s with the Explosion ease and the fall takes 0.7 s
			// with OutCubic.
			float timeVignetteExpansion = time*explosionTimeMissing;
			float timeVignetteReduction = time*(1.0f-explosionTimeMissing);
			Add(new ShaderGlobalFloatInterpolation(StyleManager.Get().backgroundVignetteIntensityPropertyId, 0.5f, max, timeVignetteExpansion ,Ease.Explosion));
			Add(new ShaderGlobalFloatInterpolation(StyleManager.Get().backgroundVignetteIntensityPropertyId, max, 0.5f, timeVignetteReduction ,Ease.OutCubic));
		}
	}
}
