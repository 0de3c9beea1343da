/*
 * Folds one value into a running mean of numElements values. The int overload truncates: a mean of
 * 3 over 2 values plus 4 gives 10 / 3 = 3.
 */
namespace lemon
{
    public class StatisticsUtils
    {
        public static int AddToAverage(int currentAverage, int numElements, int newValue)
        {
            int newScore = (currentAverage * numElements + newValue) / (numElements + 1);
            return newScore;
        }

        public static float AddToAverage(float currentAverage, int numElements, float newValue)
        {
            float newScore = (currentAverage * numElements + newValue) / (numElements + 1);
            return newScore;
        }
    }
}
