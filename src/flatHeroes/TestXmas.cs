using UnityEngine;
using lemon.graphic;
using lemon;

namespace flatHeroes
{
	/// <summary>
	/// An empty component with no behaviour yet.
	/// </summary>
	public class TestXmas : MonoBehaviour 
	{
		// Use this for initialization
		void Start () 
		{
		
		}
		

	}
}
