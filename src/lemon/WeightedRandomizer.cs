/*
 * Picks one key of a dictionary with probability proportional to its int weight. The picker keeps
 * a reference to the caller's dictionary, so later changes to it affect draws, and each TakeOne
 * sorts a copy by ascending weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
    public static class WeightedRandomizer
    {
        public static WeightedRandomizer<R> From<R>(Dictionary<R, int> spawnRate)
        {
            return new WeightedRandomizer<R>(spawnRate);
        }
    }

    public class WeightedRandomizer<T>
    {
        private Dictionary<T, int> m_weights;

        public WeightedRandomizer(Dictionary<T, int> weights)
        {
            m_weights = weights;
        }

        public T TakeOne()
        {
            var rotation = Sort(m_weights);

            int k = 0;
            foreach (KeyValuePair<T, int> pair in m_weights)
            {
                k += pair.Value;
            }

            // Random.Range with ints excludes the maximum, so the draw runs from 0 to total − 1.
            // Walking the entries and subtracting each weight finds the one it falls in: with A
            // weighted 1 and B weighted 3, a draw of 0 picks A and draws 1 to 3 pick B.
            int randomSeed = UnityEngine.Random.Range(0, k);

            // Fallback used if the walk picks nothing; an empty dictionary throws here.
            var item = rotation[rotation.Count - 1].Key;

            for (int i = 0; i < rotation.Count; i++)
            {
                var pair = rotation[i];

                if (randomSeed < (pair.Value))
                {
                    item = pair.Key;
                    break;
                }
                else
                {
                    randomSeed -= (pair.Value);
                }
            }

            return item;
        }

        private List<KeyValuePair<T, int>> Sort(Dictionary<T, int> weights)
        {
            var result = new List<KeyValuePair<T, int>>(weights);
            result.Sort((firstPair, nextPair) =>
            {
                return firstPair.Value.CompareTo(nextPair.Value);
            }
            );
            return result;
        }
    }
}
