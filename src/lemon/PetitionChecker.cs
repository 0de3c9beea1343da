/*
 * Holds a result, a processing state and an id taken from a static counter. C# keeps that counter
 * per closed generic type, so each T numbers its instances from 0.
 */
namespace lemon
{
    public class PetitionChecker<T>
    {
        public enum State
        {
            None,
            Processing,
            Succeeded,
            Failed
        }

        static int m_currentId = 0;

        public State state;
        public T result;

        int m_id;

        public PetitionChecker(T defaultResult)
        {
            result = defaultResult;
            m_id = m_currentId++;
            state = State.None;
        }

        public int id { get { return m_id; } }
    }
}
