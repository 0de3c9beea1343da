/*
 * Deals indices in random order with no repeats within a pass. The values are filled like an
 * ordered range and shuffled. GetNext hands them out one by one and reshuffles after every element
 * has been returned.
 */
using UnityEngine;

public class RandomIndexArray
{
	public int[] array{get; private set;}

	int m_currentPosition;

	public RandomIndexArray(int numIndices) : this(numIndices, 0, numIndices)
	{	
	}

	public RandomIndexArray(int numElements, int numIndices) : this(numElements, 0, numIndices)
	{	
	}

	public RandomIndexArray(int numElements, int minIndex, int maxIndex)
	{
		array = new int[Mathf.Max(numElements, 0)];

		for(int i=0;i<numElements;i++){
			array[i] = (minIndex + i)%maxIndex;
		}

		Shuffle();
	}

	void Shuffle()
	{
		m_currentPosition = 0;

		// This is a Fisher-Yates shuffle. Random.Range on ints excludes its upper bound, so each
		// slot swaps with itself or with a later slot.
		for (int i = 0, l = array.Length; i < l; ++i)
		{
			// choose random element in the rest of array
			int randomI = Random.Range(i, array.Length);

			// swap elements
			int tmp = array[i];

			array[i] = array[randomI];

			array[randomI] = tmp; 
		}
	}

	public int GetNext()
	{
		// A new random order starts only once the whole array has been used.
		if(m_currentPosition == array.Length){
			Shuffle();
		}

		return array[m_currentPosition++];
	}
}
