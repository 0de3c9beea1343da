/*
 * Turns a float into display text: up to one, two or three decimals, or a TimeSpan string reading
 * the value as seconds.
 */
using UnityEngine;
using System;

namespace lemon
{
    public class ValueFormat
    {
        public enum Mode
        {
            TimeDHMS,
            RawOneDecimal,
            RawTwoDecimal,
            RawThreeDecimal
        }
        public static string Format(Mode mode, float value)
        {
            switch (mode)
            {
                case Mode.RawOneDecimal: return value.ToString(".#");
                case Mode.RawTwoDecimal: return value.ToString(".##");
                case Mode.RawThreeDecimal: return value.ToString(".###");
                case Mode.TimeDHMS:
                    {
                        // TimeSpan.ToString uses the constant format, e.g. 90061.5 gives
                        // 1.01:01:01.5000000.
                        TimeSpan ts = TimeSpan.FromSeconds(value);
                        return ts.ToString();
                    }
                default: return value.ToString();
            }
        }
    }


}
