/*
 * Builds a snowflake from quads: numBranches core strokes through the center, and at each end of
 * every core stroke a fan of numSubBranches pivoted sub-strokes. Init creates every piece at zero
 * scale, stores all renderers in m_renderers for SetColor and ActivateRenderer, and sorts the
 * actions into groups by phase. Show resets scales and alpha, grows the core strokes, then grows
 * the sub-strokes after 0.4 of showAnimationTime. Hide shrinks the sub-strokes first and the core
 * strokes after a delay. GenerateGameObject calls Init.
 */
using UnityEngine;

namespace lemon.flat
{
    public class SnowFlakeIcon : LemonObject
    {
        private Renderer[] m_renderers;
        public float showAnimationTime = 0.6f;
        public float hideAnimationTime = 0.4f;

        private float thickness = 0.018f;

        private float coreSize = 0.5f;
        private float branchSize = 0.5f;
        private float branchOverture = 90f;

        private int numBranches = 3;
        private int numSubBranches = 3;

        public SnowFlakeIcon()
        {
        }

        public new static SnowFlakeIcon GenerateGameObject()
        {
            var gObj = new GameObject();
            SnowFlakeIcon sk = gObj.AddComponent<SnowFlakeIcon>();
            sk.Init();

            Destroy(gObj.GetComponent<Collider>());


            return sk;
        }

        public new void Init()
        {
            name = "snow flake";

            // Each core stroke has two fans (A and B) of numSubBranches pieces. With 3 and 3 that
            // is 3 + 3*3*2 = 21 renderers, and indexMat fills them all.
            m_renderers = new Renderer[numBranches + numBranches * numSubBranches * 2];


            int indexMat = 0;

            float branchPos = 0f;

            // Core strokes are 360/3 = 120 degrees apart. Each centered quad spans both sides of
            // the center, so the flake shows six arms 60 degrees apart.
            float separation = 360f/numBranches;

            // The angle step inside a fan is 90/(3-1) = 45 degrees. numSubBranches must be at
            // least 2, because 1 divides by zero and gives an infinite step.
            float sep = branchOverture / (numSubBranches - 1);

            var showFirst = new ActionParallelList();
            var hideFirst = new ActionParallelList();

            var showCore = new ActionParallelList();
            var showSubSize = new ActionParallelList();

            var hideSubSize = new ActionParallelList();

            // The shader is found by name at run time and applied to every piece.
            Shader shader = Shader.Find("Transparent/Diffuse");

            for (int iBranch = 0; iBranch < numBranches; iBranch++)
            {
                var pivot = GameObject.CreatePrimitive(PrimitiveType.Quad);
                Destroy(pivot.GetComponent<Collider>());
                pivot.name = "branch " + iBranch;
                pivot.transform.ResetLocal();
                pivot.transform.parent = this.transform;
                pivot.transform.localScale = Vector3.zero;
                pivot.transform.Rotate(Vector3.forward * branchPos);
                pivot.GetComponent<Renderer>().material.shader = shader;

                m_renderers[indexMat] = pivot.GetComponent<Renderer>();
                m_renderers[indexMat].material.shader = shader;
                indexMat++;

                showCore.Add(new ScaleInterpolation(pivot.transform, new Vector3(coreSize, thickness, 1), showAnimationTime * 0.5f, Ease.OutQuad));
                hideFirst.Add(new ScaleInterpolation(pivot.transform, new Vector3(coreSize, thickness, 1), Vector3.zero, showAnimationTime * 0.5f, Ease.OutQuad));
                showFirst.Add(new SetScaleAction(pivot.transform, Vector3.zero));
                


                float rad = Mathf.Deg2Rad * branchPos;

                // posA and posB are the two ends of the core stroke, at coreSize/2 = 0.25 along
                // the branch angle and along its opposite. For the 120-degree branch, posA is
                // about (-0.125, 0.217).
                var posA = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * (coreSize * 0.5f);
                var posB = new Vector3(Mathf.Cos(rad + Mathf.PI), Mathf.Sin(rad + Mathf.PI), 0f) * (coreSize * 0.5f);
                
                // The fan starts at -overture/2 relative to the branch and steps by sep, giving
                // -45, 0 and +45 degrees. The B fan adds 180 so it points outward from the
                // opposite end.
                float branchBStartPos = -branchOverture * 0.5f;

                for (int iBranchInterBranch = 0; iBranchInterBranch < numSubBranches; iBranchInterBranch++)
                {
                    var pivotA = PrimitiveUtils.GeneratePivoted(PrimitiveType.Quad, Vector3.right * 0.5f);
                    pivotA.name = "subBranchA " + iBranch * numSubBranches + iBranchInterBranch;
                    pivotA.transform.ResetLocal();
                    pivotA.transform.parent = this.transform;
                    pivotA.transform.localScale = Vector3.zero;
                    pivotA.transform.localPosition = posA;
                    pivotA.transform.Rotate(Vector3.forward * (branchBStartPos + branchPos));

                    m_renderers[indexMat] = pivotA.GetComponentInChildren<Renderer>();
                    m_renderers[indexMat].material.shader = shader;

                    indexMat++;

                    var pivotB = PrimitiveUtils.GeneratePivoted(PrimitiveType.Quad, Vector3.right * 0.5f);
                    pivotB.name = "subBranchB " + iBranch * numSubBranches + iBranchInterBranch;
                    pivotB.transform.ResetLocal();
                    pivotB.transform.parent = this.transform;
                    pivotB.transform.localScale = Vector3.zero;
                    pivotB.transform.localPosition = posB;
                    pivotB.transform.Rotate(Vector3.forward * (branchBStartPos + branchPos + 180));

                    m_renderers[indexMat] = pivotB.GetComponentInChildren<Renderer>();
                    m_renderers[indexMat].material.shader = shader;

                    indexMat++;


                    showFirst.Add(new SetScaleAction(pivotA.transform, Vector3.zero));
                    showFirst.Add(new SetScaleAction(pivotB.transform, Vector3.zero));

                    // Sub-strokes grow to an X scale of branchSize/2 = 0.25 over half the show
                    // time.
                    showSubSize.Add(new ScaleInterpolation(pivotA.transform, new Vector3(branchSize*0.5f, thickness, 1), showAnimationTime * 0.5f, Ease.OutQuad));
                    showSubSize.Add(new ScaleInterpolation(pivotB.transform, new Vector3(branchSize * 0.5f, thickness, 1), showAnimationTime * 0.5f, Ease.OutQuad));

                    hideSubSize.Add(new ScaleInterpolation(pivotA.transform, new Vector3(branchSize * 0.5f, thickness, 1), Vector3.zero, hideAnimationTime * 0.5f, Ease.OutQuad));
                    hideSubSize.Add(new ScaleInterpolation(pivotB.transform, new Vector3(branchSize * 0.5f, thickness, 1), Vector3.zero, hideAnimationTime * 0.5f, Ease.OutQuad));

                    branchBStartPos += sep;
                }

                branchPos += separation;
            }
            // showFirst also sets the whole object's alpha to 1 while it zeroes every scale.
            var setAlpha = new LemonObject.SetColorAlphaObjectAction(this,1);
            showFirst.Add(setAlpha);

            m_show.Add(showFirst);
            m_show.Add(showCore);

            // With a show time of 0.6, the core strokes grow over 0.3 s and the sub-strokes start
            // at 0.24 s.
            m_show.Add(new DelayedAction(showSubSize, showAnimationTime * 0.4f));

            m_hide.Add(hideSubSize);
            // With a hide time of 0.4, the sub-strokes shrink over 0.2 s and the core shrink
            // starts after 0.16 s.
            m_hide.Add(new DelayedAction(hideFirst, hideAnimationTime * 0.4f));



        }

        public void SetPosition2D(float x, float y)
        {
            transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 2f));
        }
        public override void SetColor(Color color)
        {
            base.SetColor(color);

            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].material.color = color;
            }
        }
        /// <summary>
        /// Toggles all 21 stored renderers before passing the flag to the base class.
        /// </summary>
        public override void ActivateRenderer(bool active)
        {
            for (int i = 0; i < m_renderers.Length; i++)
            {
                m_renderers[i].enabled = active;
            }
            base.ActivateRenderer(active);
        }
    }
} 
