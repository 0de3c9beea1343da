/// <summary>
/// Integer variant of the same scheme, except that any mismatch between the decoded value and the
/// last value set resets to the default. The constructor sets the last value to -1 while the
/// decoded value is 0, so a read before any set returns the default. Addition relies on this: 2 + 3
/// builds a struct with default 5, and its first read returns 5.
/// </summary>
public struct ProtectedInt
{
    int m_offset;
    int m_value;
    int m_default;
    int m_lastValue;

    public ProtectedInt(int defaultValue)
    {
        m_offset = 0;
        m_value = 0;
        m_lastValue = -1;
        m_default = defaultValue;
    }

    public int val
    {
        get
        {
            int value = m_value - m_offset;

            if(value != m_lastValue)
            {
                val = m_default;
                return m_default;
            }

            return value;
        }
        set
        {
            m_offset = UnityEngine.Random.Range(-1000, 1000);
            m_value = value + m_offset;
            m_lastValue = value;
        }
    }

    public void Dispose()
    {
        m_offset = 0;
        m_value = 0;
    }

    public override string ToString()
    {
        return val.ToString ();
    }

    public static ProtectedInt operator+ (ProtectedInt a, ProtectedInt b) 
    {
        return new ProtectedInt(a.val + b.val);
    }
};
