// Stand-in for Rewired's namespace Rewired.ComponentControls.Data: a file imports it and uses
// none of its types, so it holds one empty type and nothing more.
namespace Rewired.ComponentControls.Data
{
	public sealed class CustomControllerElementTargetSet
	{
	}
}
