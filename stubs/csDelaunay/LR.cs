// Stand-in for csDelaunay's LR (outside Voronoi library; its other files are in src/csDelaunay):
// names the two ends of an Edge's ClippedEnds.
namespace csDelaunay
{
	public enum LR
	{
		LEFT,
		RIGHT
	}
}
