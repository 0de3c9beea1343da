// Stand-in for the Unity engine's UI components (UnityEngine.UI): the files name the namespace in using
// directives and call none of its members; Graphic (the UI drawing base) is all it holds here, plain.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
	}
}
