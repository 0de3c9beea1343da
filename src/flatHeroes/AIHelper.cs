/*
 * Builds a navigation graph of the current scenario for AI players, rebuilt whenever the scenario
 * is set up or rotated. One node is made per platform and per wall whose danger object is
 * inactive. Each node records its bounding-box corners, whether it stands vertical relative to
 * gravity, and whether each corner is free, near danger or blocked. Nodes then get directed lists
 * of the other nodes judged close enough to move to. The component is shared through Get, and
 * OnDrawGizmos draws the graph in the editor.
 */
using UnityEngine;

namespace flatHeroes
{
	public class AIHelper : MonoBehaviour
    {
        public PathNode[] nodeMap;
        private static AIHelper ms_instance;

		public AIHelper ()
		{
		}

        /// <summary>
        /// Returns the instance set in Awake; before any AIHelper has awoken it returns null, and
        /// with several in a scene the last one to awake wins.
        /// </summary>
        public static AIHelper Get()
        {
            return ms_instance;
        }

        void Awake()
        {
            ms_instance = this;
        }

        // Use this for initialization
        void Start () {
            Game.onScenarioSetUp.Subscribe(GenerateNodeMap);
            ScenarioBehaviour.onScenarioRotated.Subscribe(GenerateNodeMap);
        }
        
        private void GenerateNodeMap(lemon.Event caller)
        {
            // Walls whose danger object is active are left out of the graph, so they are counted
            // first to size nodeMap exactly.
            int numWalls = 0;

            for (int i = 0; i < 4; i++)
            {
                Wall wall = Game.Get().GetScenarioArea().GetWall(i);

                if (!wall.c_dangerObject.m_active)
                {
                    numWalls++;
                }
            }

            System.Collections.Generic.List<Platform> platforms = Game.Get().GetScenarioArea().c_scenarioPlatforms.GetPlatforms();
            nodeMap = new PathNode[platforms.Count + numWalls];

            // Reach limits: the values ending in 2 bound how far a target may lie against gravity,
            // the others the distance across gravity; vertical nodes use 2 and 4, others 3 and
            // 3.5.
            float maxAcceptableDist = 3.5f;
            float maxAcceptableDist2 = 3.0f;

            float maxAcceptableDistVertical = 4.0f;
            float maxAcceptableDistVertical2 = 2.0f;
            // Register platform nodes
            for (int i = 0; i < platforms.Count; i++)
            {
                Platform platform = platforms[i];
                // A node counts as vertical when the absolute cosine between its up axis and
                // gravity is below 0.5, i.e. its up axis is more than 60 degrees from the gravity
                // line either way.
                float gravityCompWithup = Vector3.Dot(platform.transform.up.normalized, Physics.gravity.normalized);
                // Renderer bounds are aligned to world axes, so size is the extent in world x and
                // y, not along the platform's own axes.
                Vector3 size = platform.twoSidedMesh.renderA.bounds.size;
                nodeMap[i] = new PathNode(new PlatformNode(platform.transform.position, Mathf.Abs(gravityCompWithup) < 0.5f, new Vector2(size.x, size.y)));
            }
            // Register walls as platforms
            int wallIndex = 0;
            for (int i = 0; i < 4; i++)
            {
                Wall wall = Game.Get().GetScenarioArea().GetWall(i);

                if (wall.c_dangerObject.m_active)
                {
                    continue;
                }

                float gravityCompWithup = Vector3.Dot(wall.transform.up.normalized, Physics.gravity.normalized);
                Vector3 size = wall.c_model.GetComponent<Renderer>().bounds.size;
                PlatformNode node = new PlatformNode(wall.transform.position, Mathf.Abs(gravityCompWithup) < 0.5f, new Vector2(size.x, size.y));
                nodeMap[platforms.Count + wallIndex] = new PathNode(node);
                wallIndex++;
            }
            // Calculate if the ends are blocked or too close to danger by other platforms
            for (int i = 0; i < nodeMap.Length; i++)
            {
                // Runs only after every node exists, because each end is tested against all other
                // nodes.
                nodeMap[i].platform.CheckEnds(nodeMap);
            }

            Vector3 gravity = Physics.gravity.normalized;
            // Calculate reachable nodes
            for (int i = 0; i < nodeMap.Length; i++)
            {
                // Reachability is directed: node i lists j when j is close enough to i's ends, and
                // the test from j to i is made separately.
                nodeMap[i].reachableNodes = new System.Collections.Generic.List<PathNode>();

                PlatformNode nodeA = nodeMap[i].platform;
                for (int j = 0; j < nodeMap.Length; j++)
                {
                    PlatformNode nodeB = nodeMap[j].platform;

                    if (i != j)
                    {
                        // B's corner segment is measured against each corner of A using the
                        // negated lemon.MathUtils.VectorDistanceSegmentPoint result; its dot with
                        // -gravity gives the component against gravity, and the part left by
                        // RemoveAxisFromVector gives the distance across gravity.
                        Vector3 vectorFromA_1_ToB_1 = -lemon.MathUtils.VectorDistanceSegmentPoint(nodeB.end1, nodeB.end2, nodeA.end1);
                        Vector3 vectorFromA_2_ToB_1 = -lemon.MathUtils.VectorDistanceSegmentPoint(nodeB.end1, nodeB.end2, nodeA.end2);

                        float fA1ToB1 = Vector3.Dot(vectorFromA_1_ToB_1, -gravity);
                        float fA2ToB1 = Vector3.Dot(vectorFromA_2_ToB_1, -gravity);

                        // Both tests use the smaller value over A's two corners: for a
                        // non-vertical A, 2.5 against gravity and 3.0 across adds B, while 3.2
                        // against gravity rejects it; for either kind a value of -4 or less also
                        // rejects it.
                        float minGravityDotDist = Mathf.Min(fA1ToB1, fA2ToB1);

                        float parallelDist1 = lemon.MathUtils.RemoveAxisFromVector(vectorFromA_1_ToB_1, gravity).magnitude;
                        float parallelDist2 = lemon.MathUtils.RemoveAxisFromVector(vectorFromA_2_ToB_1, gravity).magnitude;

                        float minParallelDist = Mathf.Min(parallelDist1, parallelDist2);

                        if (nodeA.isVertical)
                        {
                            if (minGravityDotDist < maxAcceptableDistVertical2 && minParallelDist < maxAcceptableDistVertical
                                && minGravityDotDist > -4f)
                            {
                                // Safe enough
                                nodeMap[i].reachableNodes.Add(nodeMap[j]);
                            };
                        }else if (minGravityDotDist < maxAcceptableDist2 && minParallelDist < maxAcceptableDist
                            && minGravityDotDist > -4f)
                        {
                            // Safe enough
                            nodeMap[i].reachableNodes.Add(nodeMap[j]);
                        }
                    }
                }
            }
        }

        private void OnDrawGizmos()
        {
            if (nodeMap != null)
            {
                for (int i = 0; i < nodeMap.Length; i++)
                {
                    if (nodeMap[i].platform.isVertical)
                    {
                        Gizmos.color = Color.yellow;
                    }
                    else
                    {
                        Gizmos.color = Color.green;
                    }

                    Gizmos.DrawWireCube(nodeMap[i].platform.position, new Vector3(nodeMap[i].platform.size.x, nodeMap[i].platform.size.y, 1f));

                    // Shifts lines sideways by up to 0.09 units so links between nodes at similar
                    // heights do not overlap; y = 1.234 gives ceil(123.4) % 10 = 4, a 0.04 shift,
                    // and negative y gives a negative remainder, shifting left.
                    float offset = Mathf.CeilToInt(nodeMap[i].platform.position.y * 100) % 10;

                    for (int j = 0; j < nodeMap[i].reachableNodes.Count; j++)
                    {
                        Gizmos.color = Color.cyan;
                        float toOffset = Mathf.CeilToInt(nodeMap[j].platform.position.y * 100) % 10;
                        Gizmos.DrawLine(nodeMap[i].platform.position + Vector3.right * toOffset * 0.01f, nodeMap[i].reachableNodes[j].platform.position + Vector3.right * offset * 0.01f);

                        Gizmos.color = Color.red;
                        // End markers are drawn inside the reachable-node loop, so they only show
                        // for nodes with at least one reachable node: red for blocked ends, yellow
                        // for dangerous ones.
                        if (nodeMap[i].platform.IsEnd1Blocked())
                        {
                            Gizmos.DrawWireCube(nodeMap[i].platform.end1, Vector3.one * 0.1f);
                        }

                        if (nodeMap[i].platform.IsEnd2Blocked())
                        {
                            Gizmos.DrawWireCube(nodeMap[i].platform.end2, Vector3.one * 0.1f);
                        }

                        Gizmos.color = Color.yellow;
                        if (nodeMap[i].platform.IsEnd1Dangerous())
                        {
                            Gizmos.DrawWireCube(nodeMap[i].platform.end1, Vector3.one * 0.1f);
                        }

                        if (nodeMap[i].platform.IsEnd2Dangerous())
                        {
                            Gizmos.DrawWireCube(nodeMap[i].platform.end2, Vector3.one * 0.1f);
                        }
                    }
                }
            }
        }

        public class PlatformNode
        {
            public enum EndSafety
            {
                Free,
                Dangerous,
                Blocked
            }

            public Vector3 position;
            public bool isVertical;
            public Vector2 size;

            public Vector3 end1;
            public Vector3 end2;

            public EndSafety end1Safety;
            public EndSafety end2Safety;

            public PlatformNode(Vector3 position, bool isVertical, Vector2 size)
            {
                this.position = position;
                this.isVertical = isVertical;
                this.size = size;

                // end1 and end2 are opposite corners of the bounding box, upper right and lower
                // left for a non-negative size, so a thin horizontal platform's ends are its right
                // and left tips.
                end1 = position + Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f;
                end2 = position - Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f;
            }

            public void CheckEnds(PathNode[] nodeMap)
            {
                end1Safety = CheckIfBlocked(end1, nodeMap);
                end2Safety = CheckIfBlocked(end2, nodeMap);
            }

            public bool IsEnd1Blocked()
            {
                return end1Safety == EndSafety.Blocked;
            }

            public bool IsEnd2Blocked()
            {
                return end2Safety == EndSafety.Blocked;
            }

            public bool IsEnd1Dangerous()
            {
                return end1Safety == EndSafety.Dangerous;
            }

            public bool IsEnd2Dangerous()
            {
                return end2Safety == EndSafety.Dangerous;
            }

            private EndSafety CheckIfBlocked(Vector3 end, PathNode[] nodeMap) {
                // Half the scenario width serves as the edge limit on both x and y, measured from
                // the origin.
                float scenarioSize = Game.Get().GetScenarioArea().GetWidth() * 0.5f;

                float blockedDist = 0.6f;
                float dangerDist = 0.9f;

                // Each side with an active danger wall gets its danger margin widened by 0.5; a
                // wall is assigned by checking x > 1, x < -1, y > 1 and y < -1 in that order, so
                // one matching several counts only for the first.
                float dangerAreaDown = 0, dangerAreaUp = 0, dangerAreaLeft = 0, dangerAreaRight = 0;

                for (int i = 0; i < 4; i++)
                {
                    Wall wall = Game.Get().GetScenarioArea().GetWall(i);

                    if (wall.c_dangerObject.m_active)
                    {
                        if (wall.transform.position.x > 1)
                        {
                            dangerAreaRight = 0.5f;
                        }
                        else if (wall.transform.position.x < -1)
                        {
                            dangerAreaLeft = 0.5f;
                        }
                        else if (wall.transform.position.y > 1)
                        {
                            dangerAreaUp = 0.5f;
                        }
                        else if (wall.transform.position.y < -1)
                        {
                            dangerAreaDown = 0.5f;
                        }
                    }
                }

                // Check if too close to scenario edge
                if (
                    (end.x > scenarioSize - dangerDist - dangerAreaRight)
                    || (end.x < -scenarioSize + dangerDist + dangerAreaLeft)
                    ||(end.y > scenarioSize - dangerDist - dangerAreaUp)
                    || (end.y < -scenarioSize + dangerDist + dangerAreaDown))
                {
                    // Within 0.9 of an edge (1.4 where that side has an active danger wall) is
                    // Dangerous and within 0.6 Blocked; the blocked margin is never widened. With
                    // width 20 the limit is 10, so end.x 9.2 is Dangerous and 9.5 Blocked.
                    if ((end.x > scenarioSize - blockedDist)
                        || (end.x < -scenarioSize + blockedDist)
                        || (end.y > scenarioSize - blockedDist)
                        || (end.y < -scenarioSize + blockedDist))
                    {
                        return EndSafety.Blocked;
                    }

                    return EndSafety.Dangerous;
                }

                // Check if too close to a platform
                for (int i = 0; i < nodeMap.Length; i++)
                {
                    PlatformNode platform = nodeMap[i].platform;

                    if (platform == this)
                    {
                        continue;
                    }

                    Vector3 end1 = platform.end1;
                    Vector3 end2 = platform.end2;

                    // Swaps the corners so the box test below can treat end1 as the minimum corner
                    // and end2 as the maximum; these locals hide this node's fields of the same
                    // name.
                    if (platform.end1.x > platform.end2.x || platform.end1.y > platform.end2.y)
                    {
                        end1 = platform.end2;
                        end2 = platform.end1;
                    }

                    // Overlap test of the other node's box against a square of half-size 0.9
                    // around the end, then 0.6 for Blocked; the first node that overlaps decides
                    // the result, so later nodes are not examined.
                    if (end1.x < end.x + dangerDist
                        && end2.x > end.x - dangerDist
                        && end1.y < end.y + dangerDist
                        && end2.y > end.y - dangerDist)
                    {
                        if (end1.x < end.x + blockedDist
                            && end2.x > end.x - blockedDist
                            && end1.y < end.y + blockedDist
                            && end2.y > end.y - blockedDist)
                        {
                            return EndSafety.Blocked;
                        }

                        return EndSafety.Dangerous;
                    }

                }

                return EndSafety.Free;
            }
        }

        public class PathNode
        {
            public PlatformNode platform;
            /// <summary>
            /// Null until GenerateNodeMap fills it, and replaced each time the graph is rebuilt.
            /// </summary>
            public System.Collections.Generic.List<PathNode> reachableNodes;

            public PathNode(PlatformNode platformNode)
            {
                platform = platformNode;
            }
        }
    }
}
