/*
 * Draws a row of maxValue bars of rising height, each an outline with a filled quad inside, and
 * shows an integer value as the number of filled quads. Init builds every bar together with one
 * switch-on and one switch-off scale action per bar, and sets the starting fill from currentValue.
 * IncreaseAction and DecreaseAction change value when they start, not when their animation ends,
 * and then run the matching bar's action. GenerateGameObject calls Init, so the object is ready on
 * return.
 */
using UnityEngine;
using lemon.anim;
using lemon.geometry;

namespace lemon.flat.ui
{
    public class ProgressionSquares : LemonObject
    {
        float spacing = 0.03f;
        float borderThickness = 0.06f;
        SquareLines[] m_outerSquares;
        Quadrilateral[] m_innerSquares;
        float m_maxWidth;
        int m_maxValue;

        ActionParallelList[] m_switchOnSquare;
        ActionParallelList[] m_switchOffSquare;

        IncreaseAction m_increaseValue;
        DecreaseAction m_decreaseValue;

        public int value
        {
            get;
            private set;
        }

        public float value01
        {
            get
            {
                // Share of filled bars: 3 of 5 gives 0.6. With maxValue 0 the float division gives
                // NaN.
                return (float)value / (float)m_maxValue;
            }
        }

        public static ProgressionSquares GenerateGameObject(float maxWidth, int maxValue, int currentValue)
        {
            GameObject go = new GameObject();
            var script = go.AddComponent<ProgressionSquares>();

            script.Init(maxWidth, maxValue, currentValue);

            GameObject.Destroy(go.GetComponent<Collider>());

            return script;
        }

        public void Init(float maxWidth, int maxValue, int currentValue)
        {
            m_maxWidth = maxWidth;
            m_maxValue = maxValue;

            name = "progression squares icon";
            // currentValue is taken as is; bars with an index at or above it start empty.
            value = currentValue;

            m_outerSquares = new SquareLines[maxValue];
            m_innerSquares = new Quadrilateral[maxValue];

            m_switchOnSquare = new ActionParallelList[maxValue];
            m_switchOffSquare = new ActionParallelList[maxValue];

            // Example: maxWidth 1 and 4 bars give 0.25 per slot and a bar width of 0.25 - 0.06 =
            // 0.19.
            float maxSquareSize = m_maxWidth / m_maxValue;
            float squareWidth = maxSquareSize - this.spacing * 2f;

            for (var i = 0; i < maxValue; ++i)
            {
                // Heights rise linearly from 0.25 to 1; a single square takes the full height and
                // sits at the centre.
                float squareHeight = maxValue > 1 ? 0.25f + (float)i / (maxValue - 1) * 0.75f : 1f;

                var outerSquare = SquareLines.GenerateGameObject();
                outerSquare.name = "squareLine" + i;
                outerSquare.thickness = borderThickness;

                outerSquare.transform.SetParentAndReset(transform);
                // Bar centres spread evenly from -maxWidth/2 to +maxWidth/2 (4 bars over width 1:
                // -0.5, -0.167, 0.167, 0.5). The Y offset puts every bar's bottom at -0.5.
                outerSquare.transform.localPosition = Vector3.right * ((maxValue > 1 ? (float)i / (maxValue - 1) : 0.5f) - 0.5f) * maxSquareSize * m_maxValue + Vector3.up * (squareHeight * 0.5f - 0.5f);
                outerSquare.sideLengthVertical = squareHeight;
                outerSquare.sideLengthHorizontal = squareWidth;
                outerSquare.Init();

                var innerSquare = Quadrilateral.GenerateGameObject();
                innerSquare.name = "quad" + i;
                innerSquare.SetShapeRhomboid(squareHeight, squareWidth, 0f);

                // The inner quad is parented to its outline, so it moves with it and scales about
                // the bar's centre.
                innerSquare.transform.SetParentAndReset(outerSquare.transform);
                innerSquare.Init();

                m_outerSquares[i] = outerSquare;
                m_innerSquares[i] = innerSquare;

                m_show.Add(outerSquare.Show());
                m_hide.Add(outerSquare.Hide());

                {
                    m_switchOnSquare[i] = new ActionParallelList();
                    // Fills in 0.15 s from the current scale, so an interrupted switch-off
                    // continues smoothly.
                    var scale = new ScaleInterpolation(innerSquare.transform, 1f, 0.15f, Ease.InOutBackStrong);
                    scale.useCurrentValueAsStart = true;
                    m_switchOnSquare[i].Add(scale);
                }

                {
                    m_switchOffSquare[i] = new ActionParallelList();
                    var scale = new ScaleInterpolation(innerSquare.transform, 0f, 0.1f, Ease.InBackLight);
                    scale.useCurrentValueAsStart = true;
                    m_switchOffSquare[i].Add(scale);
                }


                // Empty bars are shown by scaling the inner quad to zero.
                if (i >= currentValue)
                    innerSquare.transform.localScale = Vector3.one * 0f;
            }

            m_increaseValue = new IncreaseAction(this);
            m_decreaseValue = new DecreaseAction(this);
        }

        public Action GetIncreaseAction()
        {
            return m_increaseValue;
        }

        public Action GetDecreaseAction()
        {
            return m_decreaseValue;
        }

        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            for (int i = 0; i < m_maxValue; ++i)
            {
                m_outerSquares[i].color = color;
                m_innerSquares[i].color = color;
            }
        }

        /// <summary>
        /// At the maximum value it runs Action.dummy. Otherwise it raises value and stops that
        /// bar's switch-off before switching it on, so the two scales never run together. Example:
        /// value 2 becomes 3 and fills index 2.
        /// </summary>
        class IncreaseAction : WrapAction
        {
            public ProgressionSquares target;

            public IncreaseAction(ProgressionSquares target) : base()
            {
                this.target = target;
            }

            protected override void OnStart()
            {
                if (target.value < target.m_maxValue)
                {
                    target.value++;
                    target.m_switchOffSquare[target.value - 1].Stop();
                    action = target.m_switchOnSquare[target.value - 1];
                }
                else
                {
                    action = Action.dummy;
                }

                base.OnStart();
            }
        }

        class DecreaseAction : WrapAction
        {
            public ProgressionSquares target;

            public DecreaseAction(ProgressionSquares target)
                : base()
            {
                this.target = target;
            }

            protected override void OnStart()
            {
                // The bar index is taken before the decrement: value 3 empties index 2 and leaves
                // value at 2. At zero it runs Action.dummy.
                if (target.value > 0)
                {
                    target.m_switchOnSquare[target.value - 1].Stop();
                    action = target.m_switchOffSquare[target.value - 1];
                    target.value--;
                }
                else
                {
                    action = Action.dummy;
                }

                base.OnStart();
            }
        }      
    }
}
