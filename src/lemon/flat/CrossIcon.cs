/*
 * Builds a cross from two Rectangle children and fills the inherited show, immediate-show and hide
 * action lists that animate the bars' edges. GenerateObject creates the host GameObject with mesh
 * components, copies length, width and angle into the fields, and calls Init. Init creates both
 * bars with every edge at 0, rotates them in opposite directions, builds the actions in
 * InitAnimations and then sizes the bars in UpdateValues. The four SetEdgeAction fields are shared
 * between the show lists and UpdateValues, so UpdateValues must run after InitAnimations.
 */
using UnityEngine;
using System;

namespace lemon.flat
{
    public class CrossIcon : LemonObject
    {
        private Rectangle m_rectangleA;
        private Rectangle m_rectangleB;

        protected ActionList m_showCross;
        protected ActionList m_disapear;

        private Rectangle.SetEdgeAction m_setUpNorthA;
        private Rectangle.SetEdgeAction m_setUpSouthA;
        private Rectangle.SetEdgeAction m_setUpNorthB;
        private Rectangle.SetEdgeAction m_setUpSouthB;

        public float startAnimationTime = 0.3f;
        public float exitAnimationTime = 0.4f;

        public float croosWidth = 0.3f;
        public float crossLenght = 4f;

        public float angle = 45;


        public CrossIcon()
        {
        }

        /// <summary>
        /// Hides the base factory with fixed values of length 8, width 0.6 and 45-degree bars.
        /// These replace the field initializers of 4 and 0.3.
        /// </summary>
        public new static CrossIcon GenerateObject()
        {
            return GenerateObject(8f, 0.6f,45);
        }

        public static CrossIcon GenerateObject(float crossLenght, float crossWidth, float angle)
        {
            var gObj = new GameObject();
            UnityEngine.Object.Destroy(gObj.GetComponent<Collider>());

            gObj.AddComponent<MeshFilter>();
            gObj.AddComponent<MeshRenderer>();

            CrossIcon crossIcon = gObj.AddComponent<CrossIcon>();

            // These must be set before Init, because Init and InitAnimations read them when they
            // build the bars and the timed actions.
            crossIcon.croosWidth = crossWidth;
            crossIcon.crossLenght = crossLenght;
            crossIcon.angle = angle;

            crossIcon.Init();

            return crossIcon;
        }

        public void Init()
        {
            name = "Cross Icon";



            m_rectangleA = Rectangle.GenerateObject();
            m_rectangleA.transform.parent = this.transform;
            m_rectangleA.transform.position = Vector3.zero;
            // Bar A turns by -angle and bar B by +angle, so the bars are 2*angle apart. With 45
            // they cross at right angles as an X; SkullIcon's 60 puts them 120 degrees apart.
            m_rectangleA.transform.Rotate(Vector3.forward * -angle);

            // All edges start at 0, so the bar has no extent until UpdateValues or a show action
            // moves them.
            m_rectangleA.leftPos = 0;
            m_rectangleA.rightPos = 0;
            m_rectangleA.topPos = 0;
            m_rectangleA.downPos = 0;

            m_rectangleA.UpdateVertices();


            m_rectangleB = Rectangle.GenerateObject();



            m_rectangleB.transform.parent = this.transform;
            m_rectangleB.transform.position = Vector3.zero;
            m_rectangleB.transform.Rotate(Vector3.forward * angle);


            m_rectangleB.leftPos = 0;
            m_rectangleB.rightPos = 0;
            m_rectangleB.topPos = 0;
            m_rectangleB.downPos = 0;

            m_rectangleB.UpdateVertices();

            // InitAnimations creates the m_setUp* actions that UpdateValues calls Set on, so this
            // order is required.
            InitAnimations();

            UpdateValues();
        }

        /// <summary>
        /// m_show activates both bars, sets their north and south edges to half the length through
        /// the shared actions, then adds m_showCross, which moves each bar down by -length/2 over
        /// startAnimationTime. m_showImmediate activates the bars and sets the edges with no timed
        /// step. m_hide adds m_disapear, which lists step1 (the edge retractions) and then step2
        /// (deactivating both bars).
        /// </summary>
        public void InitAnimations()
        {

            m_show.Add(new ActivateGameObject(m_rectangleA.gameObject, true));
            m_show.Add(new ActivateGameObject(m_rectangleB.gameObject, true));

            // With length 8 each of these actions targets an edge value of 4. The same instances
            // sit in m_show, and two of them in m_showImmediate, so a Set in UpdateValues changes
            // every list that holds them.
            m_setUpNorthA = new Rectangle.SetEdgeAction(m_rectangleA, Direction.North, crossLenght * 0.5f);
            m_setUpSouthA = new Rectangle.SetEdgeAction(m_rectangleA, Direction.South, crossLenght * 0.5f);

            m_setUpNorthB = new Rectangle.SetEdgeAction(m_rectangleB, Direction.North, crossLenght * 0.5f);
            m_setUpSouthB = new Rectangle.SetEdgeAction(m_rectangleB, Direction.South, crossLenght * 0.5f);

            m_show.Add(m_setUpNorthA);
            m_show.Add(m_setUpSouthA);
            m_show.Add(m_setUpNorthB);
            m_show.Add(m_setUpSouthB);


            m_showImmediate.Add(new ActivateGameObject(m_rectangleA.gameObject, true));
            m_showImmediate.Add(new ActivateGameObject(m_rectangleB.gameObject, true));


            m_showImmediate.Add(m_setUpNorthA);
            // The immediate show uses a separate action with the negated value for the south edge,
            // -4 for length 8, rather than the shared +4 one.
            m_showImmediate.Add(new Rectangle.SetEdgeAction(m_rectangleA, Direction.South, -crossLenght * 0.5f));

            m_showImmediate.Add(m_setUpNorthB);
            m_showImmediate.Add(new Rectangle.SetEdgeAction(m_rectangleB, Direction.South, -crossLenght * 0.5f));

            m_showCross = new ActionList();

            m_showCross.Add(m_rectangleA.MoveDown(-crossLenght * 0.5f, startAnimationTime, Ease.InCirc));
            m_showCross.Add(m_rectangleB.MoveDown(-crossLenght * 0.5f, startAnimationTime, Ease.InCirc));

            m_show.Add(m_showCross);

            var step1 = new ActionParallelList();
            step1.Add(m_rectangleB.GenerateMoveEdge(Direction.South, crossLenght * 0.5f, exitAnimationTime, Ease.InCirc));
            // Bar A's north-edge move is wrapped in a 0.1 s delay, so it starts after bar B's
            // south-edge move; both last exitAnimationTime.
            step1.Add(new DelayedAction(m_rectangleA.GenerateMoveEdge(Direction.North, -crossLenght * 0.5f, exitAnimationTime, Ease.InCirc), 0.1f));


            var step2 = new ActionParallelList();
            step2.Add(new ActivateGameObject(m_rectangleA.gameObject, false));
            step2.Add(new ActivateGameObject(m_rectangleB.gameObject, false));

            m_disapear = new ActionList();
            m_disapear.Add(step1);
            m_disapear.Add(step2);

            m_hide.Add(m_disapear);

        }
        /// <summary>
        /// Gives each bar edges at -width/2, +width/2, and length/2 at top and bottom. With width
        /// 0.3 and length 4 that is -0.15, 0.15, 2 and 2. It then resets the shared edge actions to
        /// length/2.
        /// </summary>
        public void UpdateValues()
        {
            m_rectangleA.leftPos = -croosWidth * 0.5f;
            m_rectangleA.rightPos = croosWidth * 0.5f;
            m_rectangleA.topPos = crossLenght * 0.5f;
            m_rectangleA.downPos = crossLenght * 0.5f;

            m_rectangleB.leftPos = -croosWidth * 0.5f;
            m_rectangleB.rightPos = croosWidth * 0.5f;
            m_rectangleB.topPos = crossLenght * 0.5f;
            m_rectangleB.downPos = crossLenght * 0.5f;


            m_setUpNorthA.Set(crossLenght * 0.5f);
            m_setUpSouthA.Set(crossLenght * 0.5f);

            m_setUpNorthB.Set(crossLenght * 0.5f);
            m_setUpSouthB.Set(crossLenght * 0.5f);

            m_rectangleA.MoveDown(-this.crossLenght * 0.5f, startAnimationTime, Ease.InCirc);
            m_rectangleB.MoveDown(-this.crossLenght * 0.5f, exitAnimationTime, Ease.InCirc);


            

        }

        public void SetPosition2D(float x, float y)
        {
            // Takes x and y as screen pixels and places the cross on a plane 2 units in front of
            // Camera.main.
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color) ;

            // The bars are child objects with their own renderers, so their materials are colored
            // here in addition to the base call. Reading Renderer.material gives each bar its own
            // material instance.
            m_rectangleA.GetComponent<Renderer>().material.color = color;
            m_rectangleB.GetComponent<Renderer>().material.color = color;

        }
    }
} 
