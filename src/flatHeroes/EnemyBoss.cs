/*
 * Adds no members; boss enemies derive from this abstract Enemy subclass.
 */
namespace flatHeroes
{
	public abstract class EnemyBoss : Enemy {

	}

}
