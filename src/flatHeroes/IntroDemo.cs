/*
 * Declares a parallel action list whose constructor adds no actions.
 */
using UnityEngine;
using lemon;
using lemon.slide;
namespace flatHeroes
{
public class IntroDemo : ActionParallelList
{
	public IntroDemo()
	{

	}
}
}
