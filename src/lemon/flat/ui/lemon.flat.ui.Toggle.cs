/*
 * Draws a round toggle: a border ring, an inner disc that scales in when on and out when off, and
 * a react ring that expands and fades on each turn-on. status starts Off. TurnOnAction and
 * TurnOffAction read it when they start and run either the matching core list or a dummy, so a
 * repeated request does nothing. Each core list fires its public Event and stops the other core,
 * so a quick switch cuts the running animation short. Show and hide animate the arc space of the
 * border and inner disc.
 */
using UnityEngine;
using lemon.geometry;
using lemon.anim;

namespace lemon.flat.ui
{
    public class Toggle : LemonObject
    {
        public enum Status
        {
            On,
            Off
        }

        Circle m_borderCircle;
        Circle m_mainCircle;
        Circle m_reactCircle;

        ActionParallelList m_turnOnCore;
        ActionParallelList m_turnOffCore;

        TurnOnAction m_turnOn;
        TurnOffAction m_turnOff;

        float borderThickness = 0.06f;
        float spaceBetweenCircles = 0.08f;

        public float showAnimationTime = 0.4f;
        public float hideAnimationTime = 0.4f;

        /// <summary>
        /// Updated as soon as a turn action starts, before its animation plays.
        /// </summary>
        public Status status
        {
            get;
            private set;
        }

        /// <summary>
        /// Added to the turn-on core, so it runs each time the toggle really goes from off to on.
        /// </summary>
        public Event onTurnOn
        {
            get;
            private set;
        }

        public Event onTurnOff
        {
            get;
            private set;
        }

        public static Toggle GenerateGameObject()
        {
            GameObject go = new GameObject();
            var script = go.AddComponent<Toggle>();

            script.Init();

            GameObject.Destroy(go.GetComponent<Collider>());

            return script;
        }

        public void Init()
        {
            name = "toggle icon";
            status = Status.Off;

            int numSegs = 32;

            m_borderCircle = Circle.GenerateGameObject();
            m_borderCircle.numSegments = numSegs;
            m_borderCircle.outRadius = 0.5f;
            m_borderCircle.inRadius = 0.5f - borderThickness;
            m_borderCircle.Init();
            m_borderCircle.name = "border circle";

            m_borderCircle.transform.SetParentAndReset(transform);
            m_borderCircle.transform.Rotate(Vector3.forward * 180f);
            // Set after Init; 2π is also where hide ends, and show brings it to 0.
            m_borderCircle.space = Mathf.PI * 2f;

            m_mainCircle = Circle.GenerateGameObject();
            m_mainCircle.numSegments = numSegs;
            m_mainCircle.outRadius = 0.5f - borderThickness - spaceBetweenCircles;
            m_mainCircle.inRadius = 0f;
            m_mainCircle.Init();
            m_mainCircle.name = "main circle";

            m_mainCircle.transform.SetParentAndReset(transform);
            m_mainCircle.transform.Rotate(Vector3.forward * 180f);
            // Zero scale matches the initial Off status.
            m_mainCircle.transform.localScale = Vector3.zero;
            m_mainCircle.space = Mathf.PI * 2f;

            m_reactCircle = Circle.GenerateGameObject();
            m_reactCircle.numSegments = numSegs;
            m_reactCircle.outRadius = 0.5f;
            m_reactCircle.inRadius = 0.5f - borderThickness;
            m_reactCircle.Init();
            m_reactCircle.name = "react circle";

            m_reactCircle.transform.SetParentAndReset(transform);
            // The transparent shader is what lets the react ring's alpha fade show.
            m_reactCircle.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

            m_show.Add(new Circle.SpaceInterpolation(m_borderCircle, 0f, showAnimationTime, Ease.OutSin));
            m_show.Add(new Circle.SpaceInterpolation(m_mainCircle, 0f, showAnimationTime, Ease.OutSin));

            // This overload runs space from 0 to 2π over 0.36 s (0.4 * 0.9).
            m_hide.Add(new Circle.SpaceInterpolation(m_borderCircle, 0f, Mathf.PI * 2f, hideAnimationTime * 0.9f, Ease.OutSin));
            m_hide.Add(new Circle.SpaceInterpolation(m_mainCircle, 0f, Mathf.PI * 2f, hideAnimationTime * 0.9f, Ease.OutSin));

            float turnOnOffAnimationTime = 0.3f;
            float reactAnimationTime = 0.35f;
            {
                var scaleAction = new ScaleInterpolation(m_mainCircle.transform, 1f, turnOnOffAnimationTime, Ease.OutBackStrong);
                scaleAction.useCurrentValueAsStart = true;

                ActionParallelList notScaledCircleReact = new ActionParallelList();
                notScaledCircleReact.Add(new ActivateGameObject(m_reactCircle.gameObject, true));
                // Grows the ring from radii 0.44 to 0.5 up to 0.69 to 0.75, so its 0.06 thickness
                // stays the same, over 0.35 s.
                notScaledCircleReact.Add(new Circle.ExpandCircleAction(m_reactCircle, m_reactCircle.inRadius, m_reactCircle.outRadius, m_reactCircle.outRadius * 1.5f - borderThickness * 1f, m_reactCircle.outRadius * 1.5f, reactAnimationTime, 1f, 0f, Ease.Explosion));
                // Fades alpha from 1 to 0 in 0.2975 s, so the ring is gone before it finishes
                // growing.
                notScaledCircleReact.Add(new LemonObject.ColorAlphaObjectInterpolation(m_reactCircle, 1f, 0f, reactAnimationTime * 0.85f, Ease.OutQuad));

                ActionList reactCircleAction = new ActionList();
                reactCircleAction.Add(notScaledCircleReact);
                reactCircleAction.Add(new ActivateGameObject(m_reactCircle.gameObject, false));
                reactCircleAction.timeMode = TimeMode.Real;

                onTurnOn = new Event();

                m_turnOnCore = new ActionParallelList();
                m_turnOnCore.Add(onTurnOn);
                m_turnOnCore.Add(scaleAction);
                // Starts the react sequence 0.12 s (0.3 * 0.4) into the turn-on, while the disc is
                // still growing.
                m_turnOnCore.AddWithDelay(new ExecuteAction(reactCircleAction), turnOnOffAnimationTime * 0.4f);
            }

            {
                var scaleAction = new ScaleInterpolation(m_mainCircle.transform, 0f, turnOnOffAnimationTime, Ease.InBackStrong);
                scaleAction.useCurrentValueAsStart = true;

                onTurnOff = new Event();

                m_turnOffCore = new ActionParallelList();
                m_turnOffCore.Add(onTurnOff);
                m_turnOffCore.Add(scaleAction);

                // The stops are added only here because both lists must exist first; each core
                // halts the other when it starts.
                m_turnOnCore.Add(new StopAction(m_turnOffCore));
                m_turnOffCore.Add(new StopAction(m_turnOnCore));
            }

            m_turnOn = new TurnOnAction(this);
            m_turnOff = new TurnOffAction(this);
        }

        public Action GetTurnOnAction()
        {
            return m_turnOn;
        }

        public Action GetTurnOffAction()
        {
            return m_turnOff;
        }

        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            m_borderCircle.color = color;
            m_mainCircle.color = color;
            m_reactCircle.color = color;
        }

        public override void ActivateRenderer(bool active)
        {
            m_borderCircle.GetComponent<Renderer>().enabled = active;
            m_mainCircle.GetComponent<Renderer>().enabled = active;
            m_reactCircle.GetComponent<Renderer>().enabled = active;

            base.ActivateRenderer(active);
        }

        class TurnOnAction : WrapAction
        {
            public Toggle target;

            public TurnOnAction(Toggle target) : base()
            {
                this.target = target;
            }

            protected override void OnStart()
            {
                if (target.status == Toggle.Status.Off)
                    action = target.m_turnOnCore;
                else
                    action = Action.dummy;

                target.status = Toggle.Status.On;

                // Puts the react ring back to the border's radii (0.5 and 0.44) so each expansion
                // starts from the border. This runs even when the toggle was already on.
                target.m_reactCircle.outRadius = target.m_borderCircle.outRadius;
                target.m_reactCircle.inRadius = target.m_borderCircle.inRadius;

                base.OnStart();
            }
        }

        class TurnOffAction : WrapAction
        {
            public Toggle target;

            public TurnOffAction(Toggle target)
                : base()
            {
                this.target = target;
            }

            protected override void OnStart()
            {
                if (target.status == Toggle.Status.On)
                    action = target.m_turnOffCore;
                else
                    action = Action.dummy;

                // Set to Off whether or not the turn-off animation actually runs.
                target.status = Toggle.Status.Off;

                base.OnStart();
            }
        }
    }
}
