/// <summary>
/// Holds a float as the value plus a random integer offset in [-1000, 999] that is redrawn on every
/// set, and remembers the last value set. Reading subtracts the offset; if the result is more than
/// 1 away from the remembered value, the getter stores the default and returns it instead. Addition
/// reads both operands and sets their sum on a new struct.
/// </summary>
public struct ProtectedFloat {
    float m_offset;
    float m_value;
    float m_default;
    float m_lastValue;

    public ProtectedFloat(float defaultValue)
    {
        m_offset = 0;
        m_value = 0;
        m_lastValue = -1;
        m_default = defaultValue;
    }

    public float val
    {
        get
        {
            float value = m_value - m_offset;
            float diff = value - m_lastValue;

            if (UnityEngine.Mathf.Abs(diff) > 1)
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
        return val.ToString();
    }

    public static ProtectedFloat operator +(ProtectedFloat a, ProtectedFloat b)
    {
        float sum = a.val + b.val;
        ProtectedFloat result = new ProtectedFloat(sum);
        result.val = sum;
        return result;
    }
};
