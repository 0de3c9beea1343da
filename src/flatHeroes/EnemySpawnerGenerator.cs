/*
 * Builds a timed list of enemy waves for a scenario area by combining random choices from a fixed
 * table of per-enemy options. GenerateRandomEnemies repeatedly picks a SpawningOptions entry, asks
 * one of its LayoutOption subclasses for one or more BezierSpline paths, and asks one of its
 * SpawnRateOption entries for density, sub-wave count and timing. Each path becomes an EnemyWave
 * through GenerateEnemyWave, and WaveDuration feeds the wave's end time back into the start time
 * of the next round. Difficulty rises by 0.1 per round until the requested duration is filled, and
 * an optional finisher wave is then overlapped onto the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lemon;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using BezierPoint = lemon.BezierSpline.BezierPoint;

namespace flatHeroes
{
    /// <summary>
    /// Holds the per-enemy option tables in its constructor and turns them into wave lists.
    /// Instances carry no other state, so each GenerateRandomEnemies call is independent apart from
    /// UnityEngine.Random.
    /// </summary>
    public class EnemySpawnerGenerator
    {
        #region BASE RULES
        /// <summary>
        /// Common base for the rule types; it adds no members.
        /// </summary>
        public abstract class BaseRule { }
        
        /// <summary>
        /// Range of spawn-rate values for one enemy option, from which a concrete SpawnRate is
        /// drawn for each round.
        /// </summary>
        public class SpawnRateOption : BaseRule
        {
            /// <summary>
            /// One concrete draw: spawn points per unit of spline length, sub-wave count, spacing
            /// between spawns and delay after each pass along the spline.
            /// </summary>
            public class SpawnRate
            {
                public float pointsAlongSplinePerUnit;
                public int numSubWaves;
                public float interval;
                public float delayBetweenSubWaves;

                public SpawnRate(float pointsAlongSplinePerUnit, int numSubWaves, float interval, float delayBetweenSubWaves)
                {
                    this.pointsAlongSplinePerUnit = pointsAlongSplinePerUnit;
                    this.numSubWaves = numSubWaves;
                    this.interval = interval;
                    this.delayBetweenSubWaves = delayBetweenSubWaves;
                }
            }
            
            /// <summary>
            /// Each min/max pair bounds one SpawnRate field. The min end is used at difficulty 0
            /// for density and sub-waves, and at difficulty 1 for interval and delay.
            /// </summary>
            private float m_minPointsAlongSplinePerUnit;
            private float m_maxPointsAlongSplinePerUnit;

            private int m_minNumSubWaves;
            private int m_maxNumSubWaves;

            private float m_minInterval;
            private float m_maxInterval;

            private float m_minDelayBetweenSubWaves;
            private float m_maxDelayBetweenSubWaves;
            
            public SpawnRateOption(float minPointsAlongSplinePerUnit, float maxPointsAlongSplinePerUnit, int minNumSubWaves, int maxNumSubWaves, float minInterval, 
                float maxInterval, float minDelayBetweenSubWaves, float maxDelayBetweenSubWaves)
            {
                this.m_minPointsAlongSplinePerUnit = minPointsAlongSplinePerUnit;
                this.m_maxPointsAlongSplinePerUnit = maxPointsAlongSplinePerUnit;
                this.m_minNumSubWaves = minNumSubWaves;
                this.m_maxNumSubWaves = maxNumSubWaves;

                this.m_minInterval = minInterval;
                this.m_maxInterval = maxInterval;

                this.m_minDelayBetweenSubWaves = minDelayBetweenSubWaves;
                this.m_maxDelayBetweenSubWaves = maxDelayBetweenSubWaves;
            }

            /// <summary>
            /// Draws each value with Mathf.Lerp at a t jittered ±20% around difficulty (or its
            /// inverse). Mathf.Lerp clamps t to 0..1, so at difficulty 1 the upper part of the
            /// jitter simply lands on the max. Example for the mine option at difficulty 0.5:
            /// density t is 0.4..0.6, giving 3.2..3.8 points per unit, and interval t is also
            /// 0.4..0.6, giving 0.15..0.2.
            /// </summary>
            public SpawnRate GenerateSpawnRates(float difficulty)
            {
                // Interval and delay use the inverse, so harder rounds move them toward their min
                // values.
                float easeDifficulty = 1f - difficulty;
                float pointsAlongSplinePerUnit = Mathf.Lerp(m_minPointsAlongSplinePerUnit, m_maxPointsAlongSplinePerUnit, Random.Range(difficulty * 0.8f, difficulty * 1.2f));
                // Sub-wave count is rounded after the lerp. With a range of 1..3 at difficulty
                // 0.5, t is 0.4..0.6, the lerp gives 1.8..2.2 and the rounded count is 2.
                int numSubWaves = Mathf.RoundToInt(Mathf.Lerp(m_minNumSubWaves, m_maxNumSubWaves, Random.Range(difficulty * 0.8f, difficulty * 1.2f)));
                float interval = Mathf.Lerp(m_minInterval, m_maxInterval, Random.Range(easeDifficulty * 0.8f, easeDifficulty * 1.2f));
                float delayBetweenSubWaves = Mathf.Lerp(m_minDelayBetweenSubWaves, m_maxDelayBetweenSubWaves, Random.Range(easeDifficulty * 0.8f, easeDifficulty * 1.2f));

                var spawnRates = new SpawnRate(pointsAlongSplinePerUnit, numSubWaves, interval, delayBetweenSubWaves);
                return spawnRates;
            }
        }

        /// <summary>
        /// Nested enum only; no code in this file reads it.
        /// </summary>
        private abstract class OtherEnemiesConstraint : BaseRule
        {
            public enum Flexibility
            {
                Never,
                Rarely,
                Easier,
                Harder,
                SounsGood,

                Count
            }
        }
        #endregion

        #region LAYOUT OPTIONS
        /// <summary>
        /// Base for path generators. Subclasses build raw layouts in GenerateSplinesInternal, and
        /// GenerateSplines may then cut each of them in half.
        /// </summary>
        public abstract class LayoutOption : BaseRule
        {
            /// <summary>
            /// One enemy path plus the direction the spawned enemies treat as up.
            /// </summary>
            public class Layout
            {
                public BezierSpline spline;
                public Vector3 spawnUp;

                public Layout(BezierSpline spline, Vector3 spawnUp)
                {
                    this.spline = spline;
                    this.spawnUp = spawnUp;
                }
            }
            
            /// <summary>
            /// Chance, compared against Random.value, that every layout from one call is split. The
            /// value 0 never splits because Random.value is never below 0.
            /// </summary>
            private float m_splitProbability;
            
            protected abstract List<Layout> GenerateSplinesInternal(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty);

            protected LayoutOption(float splitProbability)
            {
                m_splitProbability = splitProbability;
            }
            
            /// <summary>
            /// Callers use this public entry point rather than GenerateSplinesInternal, so that
            /// splitting applies to every subclass.
            /// </summary>
            public List<Layout> GenerateSplines(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty)
            {
                var layouts = GenerateSplinesInternal(scenarioArea, platformList, difficulty);

                if (Random.value < m_splitProbability)
                {
                    var splittedLayouts = new List<Layout>();
                    // One coin flip decides the direction of every half in this call.
                    bool splitInvert = Random.value < 0.5f;
                    
                    for (int i = 0; i < layouts.Count; i++)
                    {
                        var layout = layouts[i];

                        int numPoints = layout.spline.m_points.Count;

                        // A single-point spline cannot be halved, so it is dropped from the split
                        // result. If every layout has one point, the returned list is empty.
                        if (numPoints == 1)
                        {
                            continue;
                        }
                        
                        // Example: 4 points give midPoint 2, and 3 points give midPoint 1.
                        int midPoint = numPoints / 2;

                        List<BezierPoint> beziers1;
                        // For an even count, the first half is points 0..midPoint-1 plus a new
                        // point placed 0.2 units from the gap centre toward point midPoint-1. With
                        // 4 points that is p0, p1 and a point near the middle of p1-p2. Because
                        // diff runs from point midPoint toward point midPoint-1, adding it moves
                        // the new point back toward the first half.
                        if (numPoints % 2 == 0)
                        {
                            beziers1 = layout.spline.m_points.GetRange(0, midPoint);
                            var middleBetweenMidPoints = (layout.spline.m_points[midPoint - 1].position + layout.spline.m_points[midPoint].position) * 0.5f;
                            var diff = layout.spline.m_points[midPoint - 1].position - layout.spline.m_points[midPoint].position;
                            var extraAddedPoints = middleBetweenMidPoints + diff.normalized * 0.2f;
                            beziers1.Add(new BezierPoint(extraAddedPoints));
                        }
                        else
                        {
                            // For an odd count, the first half ends on the middle point itself.
                            // With 3 points that is p0 and p1.
                            beziers1 = layout.spline.m_points.GetRange(0, midPoint + 1);
                        }

                        // Exactly one half is reversed. When splitInvert is true both halves run
                        // outward from the middle; when it is false both run inward toward it.
                        if (splitInvert)
                        {
                            beziers1.Reverse();
                        }
                        
                        var spline1 = new BezierSpline() {m_points = beziers1};
                        splittedLayouts.Add(new Layout(spline1, layout.spawnUp));
                        
                        
                        // With 3 points this is p1 and p2, so both halves share the middle point.
                        // With 4 points it is p2 and p3.
                        var beziers2 = layout.spline.m_points.GetRange(midPoint, numPoints - midPoint);
                        
                        if (numPoints % 2 == 0)
                        {
                            var middleBetweenMidPoints = (layout.spline.m_points[midPoint - 1].position + layout.spline.m_points[midPoint].position) * 0.5f;
                            var diff = layout.spline.m_points[midPoint - 1].position - layout.spline.m_points[midPoint].position;
                            // Subtracting diff places this point 0.2 units toward point midPoint,
                            // leaving a 0.4-unit gap between the two halves.
                            var extraAddedPoints = middleBetweenMidPoints - diff.normalized * 0.2f;
                            beziers2.Insert(0, new BezierPoint(extraAddedPoints));
                        }

                        if (!splitInvert)
                        {
                            beziers2.Reverse();
                        }
                        
                        var spline2 = new BezierSpline() {m_points = beziers2};
                        splittedLayouts.Add(new Layout(spline2, layout.spawnUp));
                    }

                    layouts = splittedLayouts;
                }

                return layouts;
            }

            /// <summary>
            /// Vector3.Reflect reflects across the plane whose normal is axis. With Vector3.right,
            /// (3, 2, 0) becomes (-3, 2, 0): a left-right mirror that keeps point order, so the
            /// mirrored path moves the opposite way along x.
            /// </summary>
            protected Layout GenerateSymmetricalLayout(Layout layout, Vector3 axis)
            {
                int totalPoints = layout.spline.m_points.Count;

                var symmetricalSpline = new BezierSpline();
                
                for (int count = 0; count < totalPoints; ++count)
                {
                    BezierPoint point = layout.spline.m_points[count];
                    symmetricalSpline.AddPoint(Vector3.Reflect(point.position, axis));
                    // Index count matches the point just added, on the assumption that the new
                    // spline starts with no points. Only noTangent is carried over from each
                    // source point.
                    symmetricalSpline.m_points[count].noTangent = point.noTangent;
                }

                // spawnUp is mirrored as well, so (1, 0, 0) becomes (-1, 0, 0) and the copy faces
                // the mirrored wall.
                return new Layout(symmetricalSpline, Vector3.Reflect(layout.spawnUp, axis));
            }
        }

        /// <summary>
        /// Path through random points scattered inside the area, with enemies facing world up.
        /// </summary>
        private class RandomPositionLayout : LayoutOption
        {
            private float m_margins;
            private int m_minPoints;
            private int m_maxPoints;
            
            public RandomPositionLayout(int minPoints, int maxPoints, float splitProbability, float margins) : base(splitProbability)
            {
                m_margins = margins;
                m_minPoints = minPoints;
                m_maxPoints = maxPoints;
            }
            
            protected override List<Layout> GenerateSplinesInternal(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty)
            {
                // This is the integer overload of Random.Range, so the maximum is exclusive: 2..5
                // yields 2, 3 or 4 points.
                var numPoints = Random.Range(m_minPoints, m_maxPoints);
                var spline = new BezierSpline();
                
                for (int i = 0; i < numPoints; i++)
                {
                    spline.AddPoint(FindValidPoint(scenarioArea));
                }

                var result = new List<Layout>();
                result.Add(new Layout(spline, Vector3.up));
                return result;
            }

            /// <summary>
            /// Both coordinates are drawn from the same width-based range centred on the origin and
            /// inset by m_margins. For width 10 and margins 0.5 that range is -4.5..4.5.
            /// </summary>
            Vector3 FindValidPoint(ScenarioArea scenarioArea)
            {
                float halfWidth = scenarioArea.GetWidth() * 0.5f - m_margins;
                var point = new Vector3(Random.Range(-halfWidth, halfWidth), Random.Range(-halfWidth, halfWidth), 0f);
                return point;
            }
        }

        /// <summary>
        /// Straight vertical line along the left or right wall, optionally mirrored to the opposite
        /// wall.
        /// </summary>
        private class SidesLineLayout : LayoutOption
        {
            private float m_margins;
            private float m_symmetryProbability;
            private float m_maxLength;
            private float m_minLength;

            public SidesLineLayout(float splitProbability, float margins, float symmetryProbability, float minLength, float maxLength) : base(splitProbability)
            {
                m_margins = margins;
                m_symmetryProbability = symmetryProbability;
                m_maxLength = maxLength;
                m_minLength = minLength;
            }
            
            protected override List<Layout> GenerateSplinesInternal(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty)
            {
                float fullWidth = scenarioArea.GetWidth();
                // This is the x position of the chosen wall, inset by m_margins. Its sign, flipped
                // below, picks the side.
                float halfWidth = fullWidth * 0.5f - m_margins;
                Vector3 verticalDirection = Vector3.up;

                if (Random.value < 0.5f)
                {
                    halfWidth = -halfWidth;
                }
                    
                if(Random.value < 0.5f)
                {
                    verticalDirection = -verticalDirection;
                }

                // Length is lerped at a t of 0.5..1.2 times difficulty and capped so that it fits
                // between the margins.
                float length = Mathf.Min(Mathf.Lerp(m_minLength, m_maxLength, Random.Range(difficulty * 0.5f, difficulty * 1.2f)), fullWidth - m_margins * 2);

                // The start y range is shrunk on the side the line travels toward, so that its end
                // stays inside the margins. Example: width 10, margins 0.2, length 4, going up:
                // start is in -4.8..0.8 and end is in -0.8..4.8.
                float minRandom = -fullWidth / 2 + m_margins;
                if (verticalDirection.y < 0)
                {
                    minRandom += length;
                }
                
                float maxRandom = fullWidth / 2 - m_margins;
                if (verticalDirection.y > 0)
                {
                    maxRandom -= length;
                }
                
                Vector3 spawnPosition = new Vector3(halfWidth, Random.Range(minRandom, maxRandom), 0f);

                var layouts = new List<Layout>();
                // -Sign(halfWidth) makes enemies on the right wall face left and enemies on the
                // left wall face right, pointing into the area.
                var layout = new Layout(GenerateSideSpline(spawnPosition, verticalDirection, length), Vector3.right * -Mathf.Sign(halfWidth));
                layouts.Add(layout);

                // The mirror uses the right axis, so it lands on the opposite wall with the same y
                // range and direction.
                if (Random.value < m_symmetryProbability)
                {
                    var symmetricalLayout = GenerateSymmetricalLayout(layout, Vector3.right);
                    layouts.Add(symmetricalLayout);
                }
                
                return layouts;
            }
            
            /// <summary>
            /// Two-point straight spline from initialPosition along direction for length units.
            /// </summary>
            BezierSpline GenerateSideSpline(Vector3 initialPosition, Vector3 direction, float length)
            {
                var spline = new BezierSpline();
                spline.AddPoint(initialPosition);
                spline.AddPoint(initialPosition + direction * length);
                return spline;
            }
        }

        /// <summary>
        /// Horizontal line just below the top edge, facing down. It is either one centred line or
        /// two mirrored lines that both move toward the centre.
        /// </summary>
        private class CeilingLineLayout : LayoutOption
        {
            private float m_margins;
            private float m_maxLength;
            private float m_minLength;

            public CeilingLineLayout(float splitProbability, float margins, float minLength, float maxLength) : base(splitProbability)
            {
                m_margins = margins;
                m_maxLength = maxLength;
                m_minLength = minLength;
            }
            
            protected override List<Layout> GenerateSplinesInternal(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty)
            {
                float fullWidth = scenarioArea.GetWidth();
                // Used as the y of the top edge, inset by m_margins; the area width also serves as
                // its vertical extent here.
                float halfWidth = fullWidth * 0.5f - m_margins;
                Vector3 horizontalDirection = Vector3.right;
                
                if(Random.value < 0.5f)
                {
                    horizontalDirection = -horizontalDirection;
                }
                
                if (Random.value < 0.5f) // 50% probability is full line on the ceiling
                {
                    float length = Mathf.Min(Mathf.Lerp(m_minLength, m_maxLength, Random.Range(difficulty * 0.5f, difficulty * 1.2f)), fullWidth - m_margins * 2);
                    // The line is centred on x = 0 and starts on the side opposite its travel
                    // direction. Example: length 4 going right runs from -2 to 2.
                    float startingHorizontalSide = -length * 0.5f;

                    if (horizontalDirection.x < 0)
                    {
                        startingHorizontalSide = -startingHorizontalSide;
                    }

                    var spawnPosition = new Vector3(startingHorizontalSide, halfWidth, 0);
                    var layouts = new List<Layout>();
                    var layout = new Layout(GenerateSideSpline(spawnPosition, horizontalDirection, length), -Vector3.up);
                    layouts.Add(layout);
                    return layouts;
                }

                {
                    // This branch caps the length at half the width minus two margins. That keeps
                    // the start range below non-empty, because -maxLength stays above -(half width
                    // - margins).
                    float maxLength = Mathf.Min(Mathf.Lerp(m_minLength, m_maxLength, Random.Range(difficulty * 0.5f, difficulty * 1.2f)), fullWidth * 0.5f - m_margins * 2);
	                // The start lies on the left half, far enough left that start + maxLength ≤ 0.
	                // Example: width 10, margins 0.2, maxLength 3 gives a start in -4.8..-3 and an
	                // end in -1.8..0.
	                float minCeilingPositionToStopShowingEnemy = Random.Range( -(fullWidth * 0.5f - m_margins), -maxLength);
	
	                // When travelling left, the start is mirrored to the right half, so the line
	                // still ends at or before the centre.
	                if (horizontalDirection.x < 0)
	                {
	                    minCeilingPositionToStopShowingEnemy = -minCeilingPositionToStopShowingEnemy;
	                }
                
                    var spawnPosition = new Vector3(minCeilingPositionToStopShowingEnemy, halfWidth, 0);
                    var layouts = new List<Layout>();
                    var layout = new Layout(GenerateSideSpline(spawnPosition, horizontalDirection, maxLength), -Vector3.up);
                    layouts.Add(layout);
	                // The mirrored copy travels the opposite way, so both lines always move toward
	                // x = 0.
	                layouts.Add(GenerateSymmetricalLayout(layout, Vector3.right));
                    return layouts;
                }
            }
            
            BezierSpline GenerateSideSpline(Vector3 initialPosition, Vector3 direction, float length)
            {
                var spline = new BezierSpline();
                spline.AddPoint(initialPosition);
                spline.AddPoint(initialPosition + direction * length);
                return spline;
            }
        }
        
        /// <summary>
        /// One or two single-point spawns at the area centre or beside the platform nearest to it.
        /// The base is constructed with split probability 0, so these layouts are never split.
        /// </summary>
        private class CenteredPositionLayout : LayoutOption
        {
            private float m_margins;
            
            public CenteredPositionLayout(float margins) : base(0f)
            {
                m_margins = margins;
            }
            
            /// <summary>
            /// The target starts at the origin facing up or down at random. Platform checks below
            /// may override that.
            /// </summary>
            protected override List<Layout> GenerateSplinesInternal(ScenarioArea scenarioArea, PlatformSave[] platformList, float difficulty)
            {
                var targetPoint = Vector3.zero;
                var targetUp = Vector3.up;

                if (Random.value < 0.5f)
                {
                    targetUp = -targetUp;
                }

                // Stays null when platformList is empty; the random centre placement is then used
                // as is.
                PlatformSave bestPlatform = null;
                float bestPlatformDistance = float.PositiveInfinity;

                for (int i = 0; i < platformList.Length; i++)
                {
                    var platform = platformList[i];
                    // This gives a direction perpendicular to upVector in the XY plane, i.e. along
                    // the platform.
                    var platformRight = Vector3.Cross(Vector3.forward, platform.upVector);
                    // The segment covers only the middle half of the platform, a quarter of its
                    // length each side of position. Distance to the origin is measured against
                    // that segment.
                    var platformCorner1 = platform.position + platformRight * platform.length * 0.25f;
                    var platformCorner2 = platform.position - platformRight * platform.length * 0.25f;
                    var distanceToCenter = MathUtils.DistanceSegmentPoint(platformCorner1, platformCorner2, targetPoint);

                    if (distanceToCenter < bestPlatformDistance)
                    {
                        bestPlatformDistance = distanceToCenter;
                        bestPlatform = platform;
                    }
                }

                if (bestPlatform != null)
                {
                    // A platform close to the centre moves the spawn to m_margins off its surface,
                    // on a random side and facing away from it. With margins 1, this applies when
                    // the middle half lies within 1.5 units.
                    if (bestPlatformDistance < m_margins + 0.5f)
                    {
                        if (Random.value < 0.5f)
                        {
                            targetPoint = bestPlatform.position + bestPlatform.upVector * m_margins;
                            targetUp = bestPlatform.upVector;
                        }
                        else
                        {
                            targetPoint = bestPlatform.position - bestPlatform.upVector * m_margins;
                            targetUp = -bestPlatform.upVector;
                        }
                    }
                    else if (bestPlatformDistance < 2f)
                    {
                        // Between that threshold and 2 units, the spawn stays at the origin but
                        // faces vertically away from the platform.
                        if (bestPlatform.position.y > targetPoint.y)
                        {
                            targetUp = -Vector3.up;
                        }
                        else
                        {
                            targetUp = Vector3.up;
                        }
                    }
                }

                var layouts = new List<Layout>();
                
                // A mostly horizontal up can only come from a platform's upVector in the branch
                // above.
                if (Mathf.Abs(targetUp.x) > 0.5f)
                {
                    var spline1 = new BezierSpline();
                    spline1.AddPoint(targetPoint);
                    layouts.Add(new Layout(spline1, targetUp));

                    var spline2 = new BezierSpline();
                    // targetPoint minus 2·m_margins along up equals the platform position minus
                    // m_margins, which places a second spawn on the far side of the platform,
                    // facing the other way.
                    spline2.AddPoint(targetPoint - targetUp * m_margins * 2);
                    layouts.Add(new Layout(spline2, -targetUp));
                }
                else
                {
                    var spline = new BezierSpline();
                    spline.AddPoint(targetPoint);
                    layouts.Add(new Layout(spline, targetUp));
                }

                return layouts;
            }
        }
        #endregion

        /// <summary>
        /// Everything one enemy entry can spawn with: its type, a difficulty tag, and weighted
        /// pools of layouts and spawn rates.
        /// </summary>
        public class SpawningOptions
        {
            public Enemy.Type enemyType;
            /// <summary>
            /// Read only by GetRandomSpawningOptionByDifficulty. GenerateRandomEnemies picks
            /// entries uniformly without it.
            /// </summary>
            public float waveDifficulty = 0f;
            /// <summary>
            /// Keys are option instances and values are their integer weights. Dictionary.Add
            /// throws ArgumentException if the same instance is added twice.
            /// </summary>
            private Dictionary<LayoutOption, int> layoutOptions;
            private Dictionary<SpawnRateOption, int> spawnRateOptions;

            public SpawningOptions(Enemy.Type enemyType, float enemyDifficulty)
            {
                layoutOptions = new Dictionary<LayoutOption, int>();
                spawnRateOptions = new Dictionary<SpawnRateOption, int>();
                
                this.enemyType = enemyType;
                waveDifficulty = enemyDifficulty;
            }
            
            public void AddLayoutOption(LayoutOption layoutOpition, int weight)
            {
                layoutOptions.Add(layoutOpition, weight);
            }

            /// <summary>
            /// The weighted pick is delegated to WeightedRandomizer over the key/weight pairs.
            /// </summary>
            public LayoutOption GetRandomLayoutOption()
            {
                return WeightedRandomizer.From(layoutOptions).TakeOne();
            }

            public void AddSpawnRateOption(SpawnRateOption spawnRateOption, int weight)
            {
                spawnRateOptions.Add(spawnRateOption, weight);
            }

            public SpawnRateOption GetRandomSpawnRateOption()
            {
                return WeightedRandomizer.From(spawnRateOptions).TakeOne();
            }
        }

        /// <summary>
        /// Table used by all the random pickers, filled in the constructor in a fixed order.
        /// </summary>
        private List<SpawningOptions> m_spawningOptions;
        /// <summary>
        /// Boss entries are filled in the constructor; no method in this class reads them.
        /// </summary>
        private List<SpawningOptions> m_spawningBossesOptions;

        /// <summary>
        /// Layout weights are relative within an entry. For the mine entry, 10, 50 and 60 make the
        /// ceiling line the most frequent of the three.
        /// </summary>
        public EnemySpawnerGenerator()
        {
            m_spawningOptions = new List<SpawningOptions>();
            
            // seeking mine
            var mineSpawningOptions = new SpawningOptions(Enemy.Type.SeekingMine, 0f);
            mineSpawningOptions.AddLayoutOption(new CenteredPositionLayout(0.2f), 10);
            mineSpawningOptions.AddLayoutOption(new SidesLineLayout(0.2f, 0.2f, 0.7f, 4f, 10f), 50);
            mineSpawningOptions.AddLayoutOption(new CeilingLineLayout(0.2f, 0.2f, 4f, 10f), 60);
            mineSpawningOptions.AddSpawnRateOption(new SpawnRateOption(2f, 5f, 1, 3, 0.05f, 0.3f, 0.5f, 3f), 10);
            
            m_spawningOptions.Add(mineSpawningOptions);
            
            // ninja
            var ninjasSpawningOptions = new SpawningOptions(Enemy.Type.Ninja, 0.3f);
            ninjasSpawningOptions.AddLayoutOption(new SidesLineLayout(0f, 0.1f, 0.5f, 0.5f, 2.5f), 50);
            ninjasSpawningOptions.AddLayoutOption(new CeilingLineLayout(0f, 0.1f, 0.5f, 2.5f), 60);
            // Interval range 0..0 makes the interval term of WaveDuration zero, so ninja wave
            // timing comes only from the 8..10 delay between sub-waves.
            ninjasSpawningOptions.AddSpawnRateOption(new SpawnRateOption(1f, 5f, 1, 2, 0f, 0f, 8f, 10f), 10);
            
            m_spawningOptions.Add(ninjasSpawningOptions);
            
            // bubble cell
            var bubbleCellSpawningOptions = new SpawningOptions(Enemy.Type.BubbleCell, 0.35f);
            bubbleCellSpawningOptions.AddLayoutOption(new CenteredPositionLayout(1f), 10);
            bubbleCellSpawningOptions.AddLayoutOption(new SidesLineLayout(0.2f, 0.8f, 0.15f, 1f, 5f), 50);
            bubbleCellSpawningOptions.AddLayoutOption(new CeilingLineLayout(0.2f, 0.8f, 1f, 5f), 60);
            bubbleCellSpawningOptions.AddSpawnRateOption(new SpawnRateOption(0.3f, 1f, 1, 3, 0.05f, 1f, 2f, 5f), 10);
            
            m_spawningOptions.Add(bubbleCellSpawningOptions);
            
            // ghosts
            var ghostsSpawningOptions = new SpawningOptions(Enemy.Type.Ghost, 0.4f);
            ghostsSpawningOptions.AddLayoutOption(new CenteredPositionLayout(0.5f), 10);
            ghostsSpawningOptions.AddLayoutOption(new SidesLineLayout(0.2f, 0.5f, 0.9f, 5f, 10f), 50);
            ghostsSpawningOptions.AddLayoutOption(new CeilingLineLayout(0.2f, 0.5f, 5f, 10f), 60);
            ghostsSpawningOptions.AddSpawnRateOption(new SpawnRateOption(3f, 5f, 1, 3, 0.05f, 0.3f, 0.5f, 5f), 10);
            
            m_spawningOptions.Add(ghostsSpawningOptions);
            
            // ceilingBall - one
            var ceilingBallSpawningOptions = new SpawningOptions(Enemy.Type.CeilingBall, 0.45f);
            ceilingBallSpawningOptions.AddLayoutOption(new CenteredPositionLayout(1.5f), 10);
            // Density 0 with one sub-wave yields pointsAlongSpline = max(1, 0) = 1 on the
            // single-point centred layout, so the wave is exactly one enemy.
            ceilingBallSpawningOptions.AddSpawnRateOption(new SpawnRateOption(0f, 0f, 1, 1, 0f, 0f, 0f, 0f), 10);
            
            m_spawningOptions.Add(ceilingBallSpawningOptions);
            
            // ceiling ball - more!
            var ceilingBallSpawningOptions2 = new SpawningOptions(Enemy.Type.CeilingBall, 0.5f);
            ceilingBallSpawningOptions2.AddLayoutOption(new CeilingLineLayout(0.1f, 1.2f, 2f, 5f), 60);
            ceilingBallSpawningOptions2.AddSpawnRateOption(new SpawnRateOption(0.5f, 1f, 1, 1, 0.05f, 0.3f, 3.5f, 5f), 10);
            
            m_spawningOptions.Add(ceilingBallSpawningOptions2);
            
            // targeter
            var targeterSpawningOptions = new SpawningOptions(Enemy.Type.Targeter, 0.6f);
            targeterSpawningOptions.AddLayoutOption(new CenteredPositionLayout(1f), 40);
            targeterSpawningOptions.AddLayoutOption(new SidesLineLayout(0.2f, 0.2f, 0.3f, 2f, 10f), 20);
            targeterSpawningOptions.AddLayoutOption(new CeilingLineLayout(0.2f, 0.2f, 2f, 10f), 60);
            targeterSpawningOptions.AddSpawnRateOption(new SpawnRateOption(0.5f, 5f, 1, 3, 0.05f, 1.5f, 0.5f, 5f), 10);
            
            m_spawningOptions.Add(targeterSpawningOptions);
            
            // missle
            var missleSpawningOptions = new SpawningOptions(Enemy.Type.Missle, 0.8f);
            missleSpawningOptions.AddLayoutOption(new CenteredPositionLayout(0.2f), 10);
            missleSpawningOptions.AddLayoutOption(new SidesLineLayout(0.2f, 0.2f, 0.7f, 1.5f, 4f), 50);
            missleSpawningOptions.AddLayoutOption(new CeilingLineLayout(0.2f, 0.2f, 2f, 10f), 60);
            missleSpawningOptions.AddSpawnRateOption(new SpawnRateOption(1.5f, 5f, 1, 3, 0.05f, 0.3f, 0.5f, 3f), 10);
            
            m_spawningOptions.Add(missleSpawningOptions);
            
            // minigunSquared
            var minigunSquared = new SpawningOptions(Enemy.Type.MinigunSquared, 0.9f);
            minigunSquared.AddLayoutOption(new CenteredPositionLayout(1f), 10);
            minigunSquared.AddLayoutOption(new SidesLineLayout(0.2f, 1f, 0.5f, 1f, 4f), 50);
            minigunSquared.AddLayoutOption(new CeilingLineLayout(0.2f, 1f, 1f, 4f), 60);
            minigunSquared.AddSpawnRateOption(new SpawnRateOption(0.2f, 1.2f, 1, 3, 0.5f, 2f, 0.5f, 4f), 10);
            
            m_spawningOptions.Add(minigunSquared);
            
            m_spawningBossesOptions = new List<SpawningOptions>();
            
            // bosses
            var dasherBossOption = new SpawningOptions(Enemy.Type.DasherBoss, 1f);
            dasherBossOption.AddLayoutOption(new CenteredPositionLayout(1.5f), 10);
            dasherBossOption.AddSpawnRateOption(new SpawnRateOption(0f, 0f, 1, 1, 0f, 0f, 0f, 0f), 10);
            
            m_spawningBossesOptions.Add(dasherBossOption);
            
            var bombBossOption = new SpawningOptions(Enemy.Type.SuddenBombBoss, 0.9f);
            bombBossOption.AddLayoutOption(new CenteredPositionLayout(1.5f), 10);
            bombBossOption.AddSpawnRateOption(new SpawnRateOption(0f, 0f, 1, 1, 0f, 0f, 0f, 0f), 10);
            
            m_spawningBossesOptions.Add(bombBossOption);
        }
        
        /// <summary>
        /// Returns waves in generation order, with startTime in seconds from the stage start.
        /// Rounds continue until the accumulated end time reaches a duration drawn between
        /// minDuration and maxDuration.
        /// </summary>
        public List<EnemyStage.EnemyWave> GenerateRandomEnemies(ScenarioArea scenarioArea, float initDifficulty, float minDuration, float maxDuration)
        {
            PlatformSave[] platformList;
            // Without saved scenario platforms, platforms are gathered from the scene instead;
            // only CenteredPositionLayout uses them.
            if (scenarioArea.c_scenarioPlatforms != null)
            {
                platformList = scenarioArea.c_scenarioPlatforms.GetPlatformList();
            }
            else
            {
                platformList = GeneratePlatformListFromDrawablePlatforms();
            }
            
            List<EnemyStage.EnemyWave> enemiesWaves = new List<EnemyStage.EnemyWave>();

            float difficulty = initDifficulty;
            float currentGenerationTime = 0f;
            
            float trueDuration = Random.Range(minDuration, maxDuration);
            
            // These trackers describe the last spline processed. When a round yields several
            // splines, the last one drives the next round's timing.
            EnemyStage.EnemyWave lastWave = null;
            float lastWaveStartTime = 0f;
            float lastSubWaveDuration = 0f;
            float lastWaveDuration = 0f;
            float lastWaveEndTime = 0f;

            float finalDuration = 0f;
            
            while (currentGenerationTime < trueDuration)
            {
                float easeDifficulty = 1f - difficulty;
                // prevWaveStartTime is where the previous round's first sub-wave ends, and it is
                // the earliest start allowed for the next round.
                float prevWaveStartTime = lastWaveStartTime + lastSubWaveDuration;
                
                // Easy rounds start near the end of everything so far plus up to 10 s of rest.
                // Hard rounds start near the previous sub-wave, never before it, so they overlap
                // the previous round. Example: at difficulty 0 the lerps clamp to t >= 0.8, so the
                // start is 7.4..10 s after currentGenerationTime. At difficulty 1 the start is
                // prevWaveStartTime.
                float waveStartTime = Mathf.Lerp(prevWaveStartTime, currentGenerationTime,
                    Random.Range(easeDifficulty * 0.8f, easeDifficulty * 1.2f));
                // Adds an offset of -3 s at difficulty 1 up to 10 s at difficulty 0, using the
                // same clamped, jittered t as the lerp above.
                waveStartTime += Mathf.Lerp(-3f, 10f, Random.Range(easeDifficulty * 0.8f, easeDifficulty * 1.2f));
                // The offset can push the start before prevWaveStartTime, so it is clamped back to
                // that value.
                waveStartTime = Mathf.Max(waveStartTime, prevWaveStartTime);

                // For the first round only, the start is capped at 1.5 s so the stage does not
                // open with a long empty stretch.
                if (currentGenerationTime < 0.1f)
                {
                    waveStartTime = Mathf.Min(waveStartTime, 1.5f);
                }

                // The pick is uniform over all entries regardless of waveDifficulty, and the
                // layout and rate are then weighted within that entry.
                var spawnOption = GetRandomSpawningOption();
                var layoutOption = spawnOption.GetRandomLayoutOption();
                
                var spawnRateOption = spawnOption.GetRandomSpawnRateOption();
                var spawnRate = spawnRateOption.GenerateSpawnRates(difficulty);
                
                // All splines of one round share waveStartTime, so mirrored or split layouts spawn
                // together.
                var splines = layoutOption.GenerateSplines(scenarioArea, platformList, difficulty);

                for (int i = 0; i < splines.Count; ++i)
                {
                    var layout = splines[i];
                    
                    // Distances are computed before GetTotalDistance is read.
                    layout.spline.ComputeSplineDistances();
                    float totalDistance = layout.spline.GetTotalDistance();

                    int minPointsAlongSpline = 2;
                    
                    // A single-point spline has no length, so a notional 5·difficulty units is
                    // used and one enemy is allowed. Example: difficulty 0.4 with 2 points per
                    // unit gives round(4) = 4 points.
                    if (layout.spline.m_points.Count == 1)
                    {
                        totalDistance = 5f * difficulty;
                        minPointsAlongSpline = 1;
                    }

                    var pointsNotAuthorative = Mathf.RoundToInt(spawnRate.pointsAlongSplinePerUnit * totalDistance);
                    
                    // Lines get at least 2 spawn points, so both ends can be used. Example: length
                    // 6 at 3.5 per unit gives 21.
                    int pointsAlongSpline = Mathf.Max(minPointsAlongSpline, pointsNotAuthorative);
                    var wave = GenerateEnemyWave(spawnOption.enemyType, pointsAlongSpline, spawnRate.numSubWaves, layout.spawnUp, 
                        waveStartTime, spawnRate.interval, spawnRate.delayBetweenSubWaves, layout.spline);
                    enemiesWaves.Add(wave);

                    lastWave = wave;
                    lastWaveStartTime = wave.startTime;
                    lastWaveDuration = WaveDuration(wave);
                    // Dividing by the sub-wave count gives the duration of one pass, which the
                    // next round may overlap.
                    lastSubWaveDuration = lastWaveDuration / spawnRate.numSubWaves;
                    lastWaveEndTime = lastWaveStartTime + lastWaveDuration;
                    finalDuration = lastWaveEndTime;
                    
                    // Generation time only ever moves forward; an overlapping wave that ends
                    // earlier does not pull it back.
                    currentGenerationTime = Mathf.Max(currentGenerationTime, finalDuration);
                }
                
                // increasing difficulty for the next round
                difficulty = Mathf.Min(1f, difficulty + 0.1f);
            }
            
            // adding a finisher to make sure the generation is not finished and the enemies just stop dying
            if (lastWave.enemySpawner.enemiesToSpawn > lastWave.enemySpawner.pointsAlongSpline || Random.value < 0.3f)
            {
                // The finisher is a step harder than the last round, capped at 1.
                difficulty = Mathf.Min(1f, difficulty + 0.2f);
                
                var spawnOption = GetRandomSpawningOption();
                var layoutOption = spawnOption.GetRandomLayoutOption();
                
                var spawnRateOption = spawnOption.GetRandomSpawnRateOption();
                var spawnRate = spawnRateOption.GenerateSpawnRates(difficulty);
                
                var splines = layoutOption.GenerateSplines(scenarioArea, platformList, difficulty);

                // The finisher starts before the last wave ends, by 1 s plus three points per unit
                // of spacing. Example: 3 points per unit and interval 0.2 start it 2.8 s early.
                float waveStartTime = finalDuration - 1 - spawnRate.pointsAlongSplinePerUnit * 3 * spawnRate.interval;
                
                for (int i = 0; i < splines.Count; ++i)
                {
                    var layout = splines[i];
                    
                    layout.spline.ComputeSplineDistances();
                    float totalDistance = layout.spline.GetTotalDistance();
                    
                    if (layout.spline.m_points.Count == 1)
                    {
                        // Single-point finishers use a random 1..5 units scaled by difficulty
                        // instead of the fixed 5.
                        totalDistance = Random.Range(1f, 5f) * difficulty;
                    }

                    var pointsAlongSpline = Mathf.Max(1, Mathf.RoundToInt(spawnRate.pointsAlongSplinePerUnit * totalDistance));
                    // Finisher waves always have one sub-wave.
                    var wave = GenerateEnemyWave(spawnOption.enemyType, pointsAlongSpline, 1, layout.spawnUp, 
                        waveStartTime, spawnRate.interval, spawnRate.delayBetweenSubWaves, layout.spline);
                    enemiesWaves.Add(wave);

                    lastWave = wave;
                    lastWaveStartTime = wave.startTime;
                    lastWaveDuration = WaveDuration(wave);
                    lastWaveEndTime = lastWaveStartTime + lastWaveDuration;
                    finalDuration = lastWaveEndTime;
                    
                    currentGenerationTime = Mathf.Max(currentGenerationTime, finalDuration);
                }
            }

            return enemiesWaves;
        }

        /// <summary>
        /// Uniform pick; the int overload of Random.Range excludes Count, so the index is always
        /// valid for a non-empty table.
        /// </summary>
        public SpawningOptions GetRandomSpawningOption()
        {
            int index = Random.Range(0, m_spawningOptions.Count);
            return m_spawningOptions[index];
        }

        /// <summary>
        /// Both bounds are inclusive. Example: 0.3..0.4 matches the ninja, bubble cell and ghost
        /// entries.
        /// </summary>
        public SpawningOptions GetRandomSpawningOptionByDifficulty(float minDifficulty, float maxDifficulty)
        {
            var filteredSpawningOptions = new List<SpawningOptions>();

            for (int i = 0; i < m_spawningOptions.Count; ++i)
            {
                var option = m_spawningOptions[i];
                if (option.waveDifficulty >= minDifficulty && option.waveDifficulty <= maxDifficulty)
                {
                    filteredSpawningOptions.Add(option);
                }
            }

            // When nothing matches, the pick falls back to the whole table rather than returning
            // null.
            if (filteredSpawningOptions.Count == 0)
            {
                return GetRandomSpawningOption();
            }
            
            int index = Random.Range(0, filteredSpawningOptions.Count);
            return filteredSpawningOptions[index];
        }

        /// <summary>
        /// Uniform pick among entries whose enemyType matches; CeilingBall has two such entries.
        /// </summary>
        public SpawningOptions GetRandomSpawningOptionForEnemy(Enemy.Type enemyType)
        {
            var filteredSpawningOptions = new List<SpawningOptions>();

            for (int i = 0; i < m_spawningOptions.Count; ++i)
            {
                var option = m_spawningOptions[i];
                if (option.enemyType == enemyType)
                {
                    filteredSpawningOptions.Add(option);
                }
            }

            int index = Random.Range(0, filteredSpawningOptions.Count);
            return filteredSpawningOptions[index];
        }

        /// <summary>
        /// Searches the loaded scene for DrawablePlatform components and collects each one's
        /// platformSave, in the order FindObjectsOfType returns them.
        /// </summary>
        PlatformSave[] GeneratePlatformListFromDrawablePlatforms()
        {
            var platforms = Object.FindObjectsOfType<DrawablePlatform>();
            var platformsSave = new PlatformSave[platforms.Length];

            for (int i = 0; i < platforms.Length; i++)
            {
                platformsSave[i] = platforms[i].platformSave;
            }

            return platformsSave;
        }

        
        /// <summary>
        /// Only assembles data; nothing is spawned here. delayAfterSpline is stored as the
        /// spawner's delayAfterSplineCompleted.
        /// </summary>
        public EnemyStage.EnemyWave GenerateEnemyWave(Enemy.Type enemyType, int pointsAlongSpline, int numSubWaves, Vector3 spawnUp, float startTime,
            float interval, float delayAfterSpline, BezierSpline spline)
        {

            EnemyStage.EnemyWave tw = new EnemyStage.EnemyWave();
            tw.enemySpawner = new EnemySpawner();
            tw.enemySpawner.enemyType = enemyType;
            tw.enemySpawner.pointsAlongSpline = pointsAlongSpline;
            // The total count is one set of points per sub-wave. Example: 12 points and 3
            // sub-waves give 36 enemies.
            tw.enemySpawner.enemiesToSpawn = pointsAlongSpline * numSubWaves;
            tw.enemySpawner.spawnUp = spawnUp;
            tw.startTime = startTime;
            tw.enemySpawner.interval = interval;
            tw.enemySpawner.delayAfterSplineCompleted = delayAfterSpline;
            tw.enemySpawner.spawnSpline = spline;
            return tw;
        }

        /// <summary>
        /// Estimates the wave's length in seconds from its spawner settings; the caller adds it to
        /// startTime to get the end time.
        /// </summary>
        float WaveDuration(EnemyStage.EnemyWave wave)
        {

            // The formula is one interval per unit plus one delay per pass over the spline points.
            // Example: 20 units, interval 0.2, delay 3 and 10 points give 4 + 6 = 10 s.
            // pointsAlongSpline is at least 1 from both callers, so the division is defined.
            float duration = wave.enemySpawner.GetEnemyUnitsToSpawn() * wave.enemySpawner.interval;
            duration += wave.enemySpawner.delayAfterSplineCompleted * wave.enemySpawner.GetEnemyUnitsToSpawn() /
                        wave.enemySpawner.pointsAlongSpline;
            return duration;
        }
    }
}
