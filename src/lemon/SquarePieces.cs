/*
 * Builds a flat square, or a disc of diameter 1, out of quad pieces and drives how those pieces
 * break apart. Sorted cut fractions split the height into rows, and each row is a child object.
 * Per-row sub-cuts split a row's width into more quads, and UpdateLayout sizes and places them,
 * recording the layout that Reset restores. The collider and rigidbody flags add or remove physics
 * components on every piece, and pieces created later pick up whatever flags are set. The
 * Generate... methods fill m_splitTriangles, a parallel action list that hides, shrinks, splits
 * and explodes pieces with randomized delays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
    public class SquarePieces : LemonObject
    {
        /// <summary>
        /// Square keeps every row at full width; Circle narrows each row to the disc's chord at the
        /// row's center height.
        /// </summary>
        public enum Shape { Circle, Square}
        private Shape m_shape;

		/// <summary>
		/// Pieces per row, indexed in step with m_rows and m_subCuts. Within a row the order is
		/// creation order, and UpdateLayout gives piece i the i-th interval between sub-cuts.
		/// </summary>
		private List<List<Piece>> m_pieces;

        /// <summary>
        /// Row boundaries as fractions of the height in (0,1), so n cuts make n+1 rows. This is the
        /// caller's own list, which Init sorts in place.
        /// </summary>
        private List<float> m_cuts;
        /// <summary>
        /// Per-row sorted fractions of the row width. Row r holds m_subCuts[r].Count + 1 pieces,
        /// because Init gives each row one quad and each AddSubCut adds one more.
        /// </summary>
        private List<List<float>> m_subCuts;

        /// <summary>
        /// One child object per row. Piece quads are parented under it, so positioning the row
        /// moves all of its pieces.
        /// </summary>
        List<GameObject> m_rows;


        /// <summary>
        /// Incremented for every quad GenerateRectangle creates, across all rows.
        /// </summary>
        private int m_numPieces;

        /// <summary>
        /// These values are copied into each Rigidbody when it is created, so editing them
        /// afterwards leaves existing bodies unchanged.
        /// </summary>
        public class RigidBodySettings
        {
            public RigidbodyConstraints constraints;
            public bool useGravity = true;
            public float mass = 0.1f;
            public float drag = 0.5f;
            public float angularDrag = 0.5f;
            public bool isKinematic = true;
        }

        public RigidBodySettings rigidBodySettings;
        /// <summary>
        /// The has flags mean the component exists on the pieces. The active flags hold the
        /// requested enabled or non-kinematic state, which is stored even with no components so
        /// that later ones adopt it.
        /// </summary>
        private bool m_hasRigidBodies = false;
        private bool m_rigidsBodyActive = false;
        private bool m_hasColliders = false;
        private bool m_collidersActive = false;

        public int numPieces { get { return m_numPieces; } }
        public int numRows { get { return m_rows.Count; } }


		/// <summary>
		/// Built once in Init around Reconstruct and handed out by ReconstructAction, so every
		/// caller shares the same instance.
		/// </summary>
		private Action m_reconstruct;

        //Splitter
        private List<TriangleSplitter> m_trianglesSplitter;
        /// <summary>
        /// Rebuilt from scratch by each of the Generate... methods; running it plays the break-up.
        /// </summary>
        private ActionParallelList m_splitTriangles;

        public bool hasRigidBodies
        {
            get { return m_hasRigidBodies; }
            set { SetRigidBodies(value); }
        }

        public bool hasColliders
        {
            get { return m_hasColliders; }
            set { SetColliders(value); }
        }

        public List<TriangleSplitter> trianglesSplitter { get { return m_trianglesSplitter; } }
        public ActionParallelList splitTriangles { get { return m_splitTriangles; } }

        /// <summary>
        /// Creates an empty GameObject, attaches this component and runs Init, so the result
        /// already has its rows laid out.
        /// </summary>
        public static SquarePieces GenerateGameObject(Shape shape, List<float> mainCuts)
		{

			var go = new GameObject();
			MonoBehaviour.Destroy(go.GetComponent<Collider>());

			var pieces = go.AddComponent<SquarePieces>();

            pieces.Init(shape, mainCuts);
            return pieces;
        }

        /// <summary>
        /// Each row starts with exactly one quad covering its full width. Sorting happens before
        /// any row is laid out, so row i spans m_cuts[i-1] to m_cuts[i], and row 0 and the last row
        /// extend to 0 and 1.
        /// </summary>
        public virtual void Init(Shape shape, List<float> mainCuts)
        {
            int numRows = mainCuts.Count + 1;
            m_shape = shape;

            m_cuts = mainCuts;
            m_subCuts = new List<List<float>>(numRows);

            m_pieces = new List<List<Piece>>(numRows);
            m_rows = new List<GameObject>(numRows);
            

            // This also sorts the caller's list, since m_cuts refers to the same list.
            m_cuts.Sort();

            for (int i = 0; i < numRows; ++i)
            {
                DebugTools.AssertWarning(i < mainCuts.Count && mainCuts[i] > 0 && mainCuts[i] < 1, "Alpha for cut should be between (0,1)");

                GameObject rowGO = new GameObject("row " + i);
                rowGO.transform.parent = transform;
                m_rows.Add(rowGO);

                m_subCuts.Add(new List<float>());
                m_pieces.Add(new List<Piece>());
                GenerateRectangle(i);
                UpdateLayout(i);
            }
            // Created only after the rows exist. On a fresh component the physics flags are still
            // false, so the loop above never needs these settings.
            rigidBodySettings = new RigidBodySettings();

            m_reconstruct = new DelegateAction(Reconstruct);
        }

        public int GetNumPieces(int rowIndex)
        {
            return m_pieces[rowIndex].Count;
        }

        public GameObject GetPiece(int rowIndex, int pieceIndex)
        {
            return m_pieces[rowIndex][pieceIndex].pieceObject;
        }

        public Vector3 GetOriginalPosition(int rowIndex, int pieceIndex)
        {
            return m_pieces[rowIndex][pieceIndex].originalPosition;
        }

        public void AddSubCut(int rowIndex, float alpha)
        {
            AddSubCut(rowIndex, alpha, true);
        }

        /// <summary>
        /// Each sub-cut appends a new quad to the row and re-sorts the fractions, and layout by
        /// index then reassigns positions, so the new quad can land anywhere in the row. Passing
        /// false lets several cuts be batched before a single UpdateLayout; until then the row
        /// keeps its old layout.
        /// </summary>
        public void AddSubCut(int rowIndex, float alpha, bool updateLayout)
        {
            DebugTools.AssertWarning(alpha > 0 && alpha < 1, "Alpha for cut should be between (0,1)");

            m_subCuts[rowIndex].Add(alpha);
            m_subCuts[rowIndex].Sort();

            GenerateRectangle(rowIndex);

            if (updateLayout)
            {
                UpdateLayout(rowIndex);
            }
        }

        /// <summary>
        /// Creates one quad under the row, colored and shown according to the object's current
        /// color and renderer flag. It gets physics components that match the current flags, so new
        /// pieces behave like existing ones. Its name uses the row's piece count before the add, so
        /// names run 0, 1, 2 in creation order.
        /// </summary>
        void GenerateRectangle(int rowIndex)
        {
            GameObject target = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // Removes the primitive's own collider; the only colliders pieces get are the unit
            // BoxColliders added while hasColliders is set.
            MonoBehaviour.Destroy(target.GetComponent<Collider>());
            target.name = "rectangle " + m_pieces[rowIndex].Count;
            target.transform.parent = m_rows[rowIndex].transform;
            target.transform.ResetLocal();
            target.GetComponent<Renderer>().material = ShaderUtils.diffuseMaterial;
            // Reading Renderer.material after assigning the shared material gives this quad its
            // own instance, so setting its color leaves the shared material untouched.
            target.GetComponent<Renderer>().material.color = color;
            target.GetComponent<Renderer>().enabled = activateRenderers;

            if (m_hasColliders)
            {
                GenerateBoxCollider(target);
            }
            if (m_hasRigidBodies)
            {
                GenerateRigidBody(target);
            }

            m_pieces[rowIndex].Add(new Piece(target));
            m_numPieces++;
        }

        /// <summary>
        /// Works in the parent's local space, where the whole shape spans -0.5 to 0.5 on both axes.
        /// It places the row vertically, sizes each piece and records the result as the piece's
        /// original layout.
        /// </summary>
        public void UpdateLayout(int rowIndex)
        {
            float startCutValue = 0;
            float endCutValue = 1;

            if (m_cuts.Count > 0)
            {
                if (rowIndex > 0) startCutValue = m_cuts[rowIndex - 1];
                if (rowIndex < m_cuts.Count) endCutValue = m_cuts[rowIndex];
            }

            float rowHeight = endCutValue - startCutValue;
            // Converts fractions to local coordinates. For example, with cuts [0.25, 0.75], row 1
            // spans 0.25 to 0.75, with height 0.5 and center 0.25 - 0.5 + 0.25 = 0. Row 0 has
            // height 0.25 and center -0.375.
            float rowCenter = startCutValue - 0.5f + rowHeight * 0.5f;
            

            float minX = -0.5f;
            float maxX = 0.5f;
            switch(m_shape)
            {
                case Shape.Square:
                    minX = -0.5f;
                    maxX = 0.5f;
                    break;
                case Shape.Circle:
                    // This is the chord of a circle of diameter 1 at height rowCenter. Scaling to
                    // radius 1 gives x = 2 * rowCenter and a half-chord of sqrt(1 - x²), which is
                    // then halved back. For row 0 above, x = -0.75 and y ≈ 0.661, so the row is
                    // about 0.661 wide.
                    float x = rowCenter*2;
                    float y = Mathf.Sqrt(1 - x * x);
                    maxX = Mathf.Abs(y)*0.5f;
                    minX = - maxX;
                    break;

            }

            // Despite its name, this is the row's usable width, and marginX is the empty space on
            // each side. A width of 0.661 leaves about 0.169 per side; Square leaves none.
            float scaledMinX = maxX - minX;
            float marginX = (1f - scaledMinX) * 0.5f;

            m_rows[rowIndex].transform.localPosition = Vector3.up * rowCenter;

            // More than one piece means sub-cuts exist; the loop relies on the row having exactly
            // sub-cut count + 1 pieces.
            if (m_pieces[rowIndex].Count > 1)
            {
                float lastCutValue = 0;
                for (int i = 0; i < m_subCuts[rowIndex].Count + 1; i++)
                {
                    GameObject part = m_pieces[rowIndex][i].pieceObject;

                    float cutValue = i == m_subCuts[rowIndex].Count ? 1 : m_subCuts[rowIndex][i];

                    float subWidth = (cutValue - lastCutValue) * scaledMinX;

                    part.transform.localScale = new Vector3(subWidth, rowHeight, 1);
                    // Piece i covers the interval from lastCutValue to cutValue across the row.
                    // For example, with width 1, margin 0 and sub-cuts [0.5], piece 0 is 0.5 wide
                    // at x = 0.25 - 0.5 = -0.25, and piece 1 is 0.5 wide at x = 0.5 + 0.25 - 0.5 =
                    // 0.25.
                    part.transform.localPosition = new Vector3(marginX + lastCutValue * scaledMinX + subWidth * 0.5f - 0.5f, 0, 0);

                    // These recorded values are exactly what Reset puts back later.
                    m_pieces[rowIndex][i].originalPosition = part.transform.localPosition;
                    m_pieces[rowIndex][i].originalScale = part.transform.localScale;
                    // The clamp keeps the index valid on the final pass, where the value is no
                    // longer read.
                    lastCutValue = m_subCuts[rowIndex][Mathf.Min(i, m_subCuts[rowIndex].Count - 1)];
                }
            }
            else // If only one, there are no subdivisions
            {
                // Original position and scale are recorded on this path too, so Reset on a row
                // with a single piece restores this layout.
                GameObject part = m_pieces[rowIndex][0].pieceObject;

                part.transform.localScale = new Vector3(scaledMinX, rowHeight, 1);
                // The piece sits at 0 because the margins on both sides are equal.
                part.transform.localPosition = new Vector3(0, 0, 0);

                m_pieces[rowIndex][0].originalPosition = part.transform.localPosition;
                m_pieces[rowIndex][0].originalScale = part.transform.localScale;
            }
        }


        /// <summary>
        /// Restores every piece to its last recorded position and scale and clears its rotation.
        /// Only transforms change, so rigidbody activation and renderer visibility stay as they
        /// are.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < this.numRows; ++i)
            {
                for (int j = 0; j < m_pieces[i].Count; ++j)
                {
                        m_pieces[i][j].pieceObject.transform.localPosition = m_pieces[i][j].originalPosition;
                        m_pieces[i][j].pieceObject.transform.localScale = m_pieces[i][j].originalScale;
                        m_pieces[i][j].pieceObject.transform.localRotation = Quaternion.identity;
                }
            }
        }


        /// <summary>
        /// Non-kinematic bodies move under physics. The flag is stored even when there are no
        /// rigidbodies, and GenerateRigidBody applies it when bodies are added later.
        /// </summary>
        public void ActivateRigidbodies(bool active)
        {
            m_rigidsBodyActive = active;

            if (m_hasRigidBodies)
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        m_pieces[i][j].pieceObject.GetComponent<Rigidbody>().isKinematic = !active;
                    }
                }
            }
        }

        /// <summary>
        /// The flag is stored even when there are no colliders, and GenerateBoxCollider applies it
        /// to colliders added later.
        /// </summary>
        public void ActivateColliders(bool active)
        {
            m_collidersActive = active;

            if (m_hasColliders)
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        m_pieces[i][j].pieceObject.GetComponent<Collider>().enabled = active;
                    }
                }
            }
        }
        
        /// <summary>
        /// Every piece needs a Rigidbody here, so enable hasRigidBodies first. Bodies that are
        /// still kinematic are not moved by the force.
        /// </summary>
        public void AddExplosionForce(Vector3 origin, float radious, float force)
        {
            for (int i = 0; i < this.numRows; ++i)
            {
                for (int j = 0; j < m_pieces[i].Count; ++j)
                {
                    m_pieces[i][j].pieceObject.GetComponent<Rigidbody>().AddExplosionForce(force, origin, radious);
                }
            }
        }

        /// <summary>
        /// Visible pieces get 30% of the force on their own body, while hidden pieces pass the full
        /// force to their splitter's chunks. Only GeneratePiecesTriangleSplitersLayered stores
        /// splitters in Piece, so hidden pieces from the other generators receive nothing here.
        /// </summary>
        public void AddInternalExplosionForce(Vector3 origin, float radious, float force)
        {
            for (int i = 0; i < this.numRows; ++i)
            {
                for (int j = 0; j < m_pieces[i].Count; ++j)
                {
                    var piece = m_pieces[i][j];
                    if (piece.pieceObject.GetComponent<Renderer>().enabled)
                    {
                        m_pieces[i][j].pieceObject.GetComponent<Rigidbody>().AddExplosionForce(force * 0.3f, origin, radious);
                    }else if(piece.splitter != null)
                    {
                        piece.splitter.AddExplosionForce(force, origin, radious);
                    }
                }
            }
        }

        /// <summary>
        /// Centers an internal explosion on one piece's world position; the explosion is applied to
        /// all pieces, not just that one.
        /// </summary>
        void ExplodePiece(int ring, int index, float radious, float force)
        {
            AddInternalExplosionForce(m_pieces[ring][index].pieceObject.transform.position, radious, force);
        }

        /// <summary>
        /// Returns early when the value is unchanged, so repeated sets never stack duplicate
        /// colliders. Unity defers Destroy to the end of the frame.
        /// </summary>
        void SetColliders(bool value)
        {
            if (m_hasColliders == value) return;

            m_hasColliders = value;

            if (m_hasColliders)
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        GenerateBoxCollider(m_pieces[i][j].pieceObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        MonoBehaviour.Destroy(m_pieces[i][j].pieceObject.GetComponent<BoxCollider>());
                    }
                }
            }
        }

        /// <summary>
        /// A size of one matches the quad's unit mesh, and the piece's scale stretches it to fit
        /// the piece. The collider starts enabled only after ActivateColliders(true) has been
        /// called.
        /// </summary>
        void GenerateBoxCollider(GameObject target)
        {
            var col = target.AddComponent<BoxCollider>();
            col.size = Vector3.one;
            col.enabled = m_collidersActive;
        }

        /// <summary>
        /// Returns early when the value is unchanged. New bodies copy rigidBodySettings, so adjust
        /// the settings before enabling.
        /// </summary>
        public void SetRigidBodies(bool value)
        {
            if (m_hasRigidBodies == value) return;

            m_hasRigidBodies = value;

            if (m_hasRigidBodies)
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        GenerateRigidBody(m_pieces[i][j].pieceObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.numRows; ++i)
                {
                    for (int j = 0; j < m_pieces[i].Count; ++j)
                    {
                        MonoBehaviour.Destroy(m_pieces[i][j].pieceObject.GetComponent<Rigidbody>());
                    }
                }
            }
            
        }

        void GenerateRigidBody(GameObject target)
        {
            var rigidBody = target.AddComponent<Rigidbody>();
            rigidBody.useGravity = rigidBodySettings.useGravity;
            rigidBody.mass = rigidBodySettings.mass;
            rigidBody.drag = rigidBodySettings.drag;
            rigidBody.angularDrag = rigidBodySettings.angularDrag;
            rigidBody.isKinematic = rigidBodySettings.isKinematic;
            rigidBody.constraints = rigidBodySettings.constraints;
            // The final isKinematic comes from the activation flag and overrides the settings
            // value, so new bodies match the current ActivateRigidbodies state.
            rigidBody.isKinematic = !m_rigidsBodyActive;
        }
        
        void SetLayer()
        {

        }

        public void Reconstruct()
        {
            Reset();
        }

        public Action ReconstructAction()
        {
            return m_reconstruct;
        }

        /// <summary>
        /// The arguments are forwarded in a different order: minDelay, maxDelay, time, ease.
        /// </summary>
        public ReconstructInterpolation GenerateReconstructInterpolation(float time, float minDelay, float maxDelay, Ease ease)
        {
            return new ReconstructInterpolation(this, minDelay, maxDelay, time, ease);
        }

        

        /// <summary>
        /// Builds one StopRigidbodyAction per piece, run in parallel. It reads each piece's
        /// Rigidbody, so call it while rigidbodies exist.
        /// </summary>
        public ActionParallelList GenerateStopRigidbodyAction()
        {
            var action = new ActionParallelList();
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    action.Add(new StopRigidbodyAction(m_pieces[i][j].pieceObject.GetComponent<Rigidbody>()));
                }
            }

            return action;
        }



        public override void ActivateRenderer(bool active)
        {
            base.ActivateRenderer(active);
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    m_pieces[i][j].pieceObject.GetComponent<Renderer>().enabled = active;
                }
            }
        }


        /// <summary>
        /// NameToLayer returns -1 for an unknown name, and then nothing changes. Row objects and
        /// splitter children keep their layer.
        /// </summary>
        public void SetLayerName(string name)
        {
            int layer = LayerMask.NameToLayer(name);
            if (layer < 0)
                return;

            gameObject.layer = layer;
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    m_pieces[i][j].pieceObject.layer = gameObject.layer;
                }
            }
        }


        public void GeneratePiecesTriangleSpliters(int tesselationLevel)
        {
            GeneratePiecesTriangleSpliters(tesselationLevel, 0);
        }

        /// <summary>
        /// Discards any earlier splitter lists and builds a sequence for each piece. The sequence
        /// shows the chunk parent, shrinks the chunks to (0.1, 0.1, 1) while exploding them, then
        /// hides the chunk parent again.
        /// </summary>
        public void GeneratePiecesTriangleSpliters(int tesselationLevel, float maxDelay)
        {
            m_trianglesSplitter = new List<TriangleSplitter>();
            m_splitTriangles = new ActionParallelList();
            for (int i = 0; i < numRows; i++)
            {
                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    GameObject original = m_pieces[i][j].pieceObject.gameObject;
                    TriangleSplitter spliter = original.AddComponent<TriangleSplitter>();
                    spliter.Init(original, tesselationLevel);
                    spliter.parent.transform.parent = original.transform;
                    spliter.parent.name = "baam " + i+" "+j;
                    var explosion = new ChunksExplodeOriginAction(spliter, Vector3.zero, 10);
                    ActionParallelList par = new ActionParallelList();
                    par.Add(new ActivateGameObject(spliter.parent, true));
                    par.Add(spliter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1), 0, 0, 0.5f, 0.6f, Ease.InCubic));
                    par.Add(explosion);
                    ActionList act = new ActionList();
                    act.Add(par);
                    act.Add(new ActivateGameObject(spliter.parent, false));
                    // The chunks stay hidden until the sequence's first step shows them.
                    spliter.parent.SetActive(false);
                    // With no delay, every sequence starts together and the original quad is left
                    // as it is. Otherwise each piece draws its own delay in [0, maxDelay] and
                    // hides its original's components at that moment, and its renderer is turned
                    // off right away.
                    if (maxDelay == 0)
                    {
                        m_splitTriangles.Add(act);
                    }
                    else
                    {
                        float delay = UnityEngine.Random.Range(0, maxDelay);
                        m_splitTriangles.Add(new DelayedAction(act, delay));
                        m_splitTriangles.Add(new DelayedAction(new ActivateComponents(original, false), delay));

                        m_pieces[i][j].pieceObject.GetComponent<Renderer>().enabled = false;
                    }
                    m_trianglesSplitter.Add(spliter);
                }
            }
        }



        /// <summary>
        /// Each piece shrinks to nearly zero over 1.2 with InCubic, alongside a clone of the extra
        /// action. Rows are scheduled in mirrored pairs from the outside in.
        /// </summary>
        public void GeneratePiecesTriangleSplitersRandomExplosions(int tesselationLevel, float totalTime, float waitBeforeLast, Action explodeAddAction)
        {
            m_trianglesSplitter = new List<TriangleSplitter>();
            m_splitTriangles = new ActionParallelList();
            // The number of passes is half the row count, rounded up. With 5 rows there are 3
            // passes: i = 0 covers rows 0 and 4, i = 1 covers rows 1 and 3, and i = 2 covers the
            // middle row 2 alone.
            int numDesiredRows = Mathf.Max(1, this.numRows / 2 + this.numRows % 2);
            float alpha = 1f / numDesiredRows;

            for (int i = 0; i < numDesiredRows; i++)
            {
                // Pass i eases a window from (i+1)/n to (i+2)/n of totalTime and trims the last
                // 10% of it; for example, n = 3 gives alphas 1/3 to 2/3 for i = 0. Only the
                // outermost pair is shifted by waitBeforeLast.
                float startAlpha = (i + 1) / (float)numDesiredRows;
                float endAlpha = startAlpha + alpha;
                float start = Easings.OutQuad(startAlpha) * totalTime;
                float end = Easings.OutQuad(endAlpha) * totalTime;
                float delta = end - start;
                end = end - delta * 0.1f;
                if (i == 0)
                {
                    start += waitBeforeLast;
                    end += waitBeforeLast;
                }
                for (int j = 0; j < 2; j++)
                {
                    int leftR = i;
                    int rightR = this.numRows - i - 1;
                    int r = j == 0 ? leftR : rightR;
                    // In an odd row count, both sides of the middle pass are the same row. Setting
                    // j to 2 ends the loop after one pass, so that row is not scheduled twice.
                    bool iterateAgain = (leftR == rightR);
                    if (iterateAgain)
                        j = 2;

                    for (int k = 0; k < m_pieces[r].Count; k++)
                    {
                        GameObject original = m_pieces[r][k].pieceObject.gameObject;
                        // Each piece draws its own random start within its pass's window.
                        float delay = UnityEngine.Random.Range(start, end);
                        ActionParallelList par = new ActionParallelList();
                        par.Add(new ScaleInterpolation(original.transform, Vector3.one * 0.001f, 1.2f, Ease.InCubic));
                        if(explodeAddAction != null)
                        {
                            par.Add(explodeAddAction.Clone());
                        }
                        m_splitTriangles.AddWithDelay(par, delay + 0.01f);
                        
                    }
                }
            }
        }
        
        /// <summary>
        /// Works like GeneratePiecesTriangleSpliters, but row by row, with random delays in each
        /// row's window. Each piece also hides its original components and schedules a push on the
        /// pieces just after it breaks. Chunks explode away from the transform of piece [0][0].
        /// </summary>
        public void GeneratePiecesTriangleSplitersLayered(int tesselationLevel, float totalTime, float waitBeforeLast, Action explodeAddAction)
        {
            m_trianglesSplitter = new List<TriangleSplitter>();
            m_splitTriangles = new ActionParallelList();
            float alpha = 1f/numRows;
            for (int i = 0; i < numRows; i++)
            {
                // The window for row i runs from 1-(i+1)/n to 1-i/n. With 4 rows, row 3 gets 0 to
                // 0.25 and goes first, while row 0 gets 0.75 to 1.0 and goes last.
                float startAlpha = 1- ((i + 1) / (float)numRows);
                float endAlpha = 1 - ((i + 1) / (float)numRows);
                endAlpha += alpha;
                float start = Easings.OutQuad(startAlpha) * totalTime;
                float end = Easings.OutQuad(endAlpha) * totalTime;
                float delta = end - start;
                end = end - delta*0.1f;
                float delayLength = 0.1f;
                float explosionForce = 0.01f + startAlpha * 0.01f;
                explosionForce = 0.4f;
                float explosionForceRadious = 0.3f + startAlpha * 0.3f;
                explosionForceRadious = 0.4f ;

                // Row 0 is shifted by waitBeforeLast and uses a shorter chunk delay of 0.01. Its
                // force and radius become 200 and 20 before its push is scheduled.
                if (i == 0)
                {
                    start += waitBeforeLast;
                    end += waitBeforeLast;
                    delayLength = 0.01f;
                    explosionForceRadious = 10;
                }

                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    GameObject original = m_pieces[i][j].pieceObject.gameObject;
                    TriangleSplitter spliter = original.AddComponent<TriangleSplitter>();
                    spliter.Init(original, tesselationLevel);
                    spliter.parent.transform.parent = original.transform;
                    spliter.parent.name = "baam " + i + " " + j;
                    var explosion = new ChunksExplodeFromReferenceAction(spliter, m_pieces[0][0].pieceObject.transform, delayLength, 3);
                    ActionParallelList par = new ActionParallelList();
                    par.Add(new ActivateGameObject(spliter.parent, true));
                    par.Add(spliter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1), 0, 0, 1.2f, 1.2f, Ease.InCubic));
                    par.Add(explosion);
                    ActionList act = new ActionList();
                    act.Add(par);
                    act.Add(new ActivateGameObject(spliter.parent, false));
                    spliter.parent.SetActive(false);
                    float delay = UnityEngine.Random.Range(start, end);

                    ActionParallelList par2 = new ActionParallelList();
                    par2.Add(act);
                    par2.Add(new ActivateComponents(original, false));
                    if (explodeAddAction != null)
                    {
                        par2.Add(explodeAddAction.Clone());
                    }
                    m_splitTriangles.Add(new DelayedAction(par2, delay));

                    if (i == 0)
                    {
                       explosionForce = 200;
                       explosionForceRadious = 20;
                    }
                    // Scheduled 0.01 after this piece's break-up starts, so the push follows it.
                    m_splitTriangles.Add(new DelayedAction(new PieceExplosionForceAction(this, i, j, explosionForce, explosionForceRadious), delay+0.01f));

                    // Stored here so that AddInternalExplosionForce can forward forces to the
                    // chunks once the quad is hidden.
                    m_pieces[i][j].splitter = spliter;

                    m_trianglesSplitter.Add(spliter);
                }
            }
        }

        /// <summary>
        /// Holds one quad, the layout UpdateLayout last gave it and, from the layered generator
        /// only, its splitter.
        /// </summary>
        private class Piece
        {
            public GameObject pieceObject;
            public TriangleSplitter splitter;

            public Vector3 originalPosition;
            public Vector3 originalScale;
            public Piece(GameObject pieceObject)
            {
                this.pieceObject = pieceObject;
                this.splitter = null;
            }
        }

        /// <summary>
        /// A one-shot action whose Step calls ExplodePiece for its stored piece and returns
        /// Stopped.
        /// </summary>
        private class PieceExplosionForceAction : Action
        {
            int rowIndex;
            int index;
            float force = 4;
            float radius = 4;
            SquarePieces squarePieces;

            public PieceExplosionForceAction(SquarePieces squarePieces, int rowIndex, int index, float force, float radius)
            {
                this.squarePieces = squarePieces;
                this.rowIndex = rowIndex;
                this.index = index;
                this.force = force;
                this.radius = radius;
            }
            protected override ActionStatus Step()
            {
                squarePieces.ExplodePiece(rowIndex, index, force, radius);
                return ActionStatus.Stopped;
            }
        }


        /// <summary>
        /// Applies the color to each existing piece's own material instance after the base call.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);
            for (int i = 0; i < m_rows.Count; i++)
            {
                for (int j = 0; j < m_pieces[i].Count; j++)
                {
                    m_pieces[i][j].pieceObject.GetComponent<Renderer>().material.color = color;
                }
            }
        }
    }
}
