// Stand-in for the Unity engine's UnityEngine.EventSystems namespace: the files name it in a using
// directive and call none of its members; UIBehaviour (the UI components' base) is all it holds here.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
}
