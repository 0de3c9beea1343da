namespace flatHeroes
{
	/// <summary>
	/// The kinds of play a modifier may appear in. Each value is a single bit, because
	/// Modifier.modesAllowed is a BitVector32, whose int indexer takes a bit mask.
	/// </summary>
	public enum GameplayMode
	{
		EveryManForHimself = 1,
		Coop = 2
	}
}
