/*
 * A LineContour whose curve is a sine: EvaluateValue maps alpha 0..1 linearly onto
 * minValue..maxValue and returns its sine. With the defaults 0 and PI it rises from 0 to 1 at
 * alpha 0.5 and falls back to 0 at alpha 1.
 */
using UnityEngine;

namespace lemon.flat
{
    [System.Serializable]
    public class FormulaeLineContour : LineContour
    {
        public float minValue;
        public float maxValue = Mathf.PI;

        float m_topRowFactor    = 1.0f;
        float m_bottomRowFactor = 1.0f;

        public FormulaeLineContour()
        {
        }

        public float topRowFactor
        {
            get { return m_topRowFactor; }
            set
            {
                // Marks the contour for regeneration only when the factor actually changes.
                SetNeedToUpdate(m_topRowFactor != value);
                m_topRowFactor = value;
            }
        }

        public float bottomRowFactor
        {
            get { return m_bottomRowFactor; }
            set
            {
                SetNeedToUpdate(m_bottomRowFactor != value);
                m_bottomRowFactor = value;
            }
        }

        public override float EvaluateValue(float alpha)
        {
            float val = Mathf.Lerp(minValue, maxValue, alpha);
            return Mathf.Sin(val);
        }
    }
}
