// Stand-in for the Unity engine's UnityEngine.Rendering enums that the renderers take: plain values.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
}
