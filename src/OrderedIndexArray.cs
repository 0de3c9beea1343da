/*
 * Hands out a fixed list of indices in a loop: GetNext returns each stored value in order and
 * wraps back to the first.
 */
using UnityEngine;

public class OrderedIndexArray
{
	int[] m_array;
	int m_currentPosition;

	public OrderedIndexArray(int numIndices) : this(numIndices, 0, numIndices)
	{	
	}

	public OrderedIndexArray(int numElements, int numIndices) : this(numElements, 0, numIndices)
	{	
	}

	public OrderedIndexArray(int numElements, int minIndex, int maxIndex)
	{
		m_array = new int[Mathf.Max(numElements, 0)];

		for(int i=0;i<numElements;i++){
			// Each value is (minIndex + i) modulo maxIndex. For example, 4 elements with min 1 and
			// max 3 give 1, 2, 0, 1.
			m_array[i] = (minIndex + i)%maxIndex;
		}
	}			

	public int GetNext()
	{
		int index = m_array[m_currentPosition++];

		m_currentPosition %= m_array.Length;

		return index;
	}
}
