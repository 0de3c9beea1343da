/*
 * Builds and plays the animated play icon that counts down to the start of a round. Init creates
 * the contours, ring shapes and per-boss extras, then GenerateAnimations wires them into show,
 * hide, quick-show, pause and unpause action trees that run later. The show tree grows a
 * circle-to-triangle icon; on boss levels it morphs the icon into a boss icon with two bone bars.
 * It then pops three ring pieces in turn before an explosion fires onStartList. Setup methods run
 * as DelegateActions inside those trees and reset shared state such as contour radii and
 * m_currentBoss, so Init must run before any returned action is played.
 */
#pragma warning disable 162
 
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes{
public class PlayCountDown : LemonObject {
   
    
    public Shape m_playIcon;
    public Shape m_squareBoneA;
    public Shape m_squareBoneB;



    public Circle m_waveCircleA;  
    public Circle m_auxCircle; 
    /// <summary>
    /// Three-piece ring created in Init by CircleOfCircles.GenerateGameObject and parented to this
    /// object; each countdown step explodes one piece.
    /// </summary>
    CircleOfCircles m_countDownCircles;

    public CircleContour circleContourOutA;
    public CircleContour circleContourInA;
    
    public TriangleRoundedCornersContour circleContourInB;
    public TriangleRoundedCornersContour triangleContourOutB;
    
    public float countDownTime = 0.5f;

    /// <summary>
    /// Per-boss actions indexed by BossIconsInfo boss index. Init fills every slot with
    /// Action.dummy and gives real actions to Hanger alone. SetupBossIcon copies the current boss's
    /// pair into the two WrapActions below.
    /// </summary>
    Action[] m_bossesExtraActions;
    Action[] m_bossesHideExtraActions;
 
    public ActionParallelList onStartList = new ActionParallelList();

    public ActionParallelList onShow = new ActionParallelList();
    public ActionParallelList onExpandToPlay = new ActionParallelList();
    
    public QuadRoundedCornersContour roundedSquareContourBoneA;
    public QuadRoundedCornersContour roundedSquareContourBoneB;


    /// <summary>
    /// One event list per ring piece, fired in countdown order (first, second, third step) rather
    /// than by piece index; Init sizes it to the piece count.
    /// </summary>
    public ActionParallelList[] onCountDownPiece;
    public ActionParallelList onCountDownPieceGeneral = new ActionParallelList();

    public ActionParallelList onCountDownAllPieceAtOnce = new ActionParallelList();

    public ActionParallelList onHide = new ActionParallelList();

    /// <summary>
    /// Pause and unpause run in real time, and each one begins by stopping the other.
    /// </summary>
    ActionParallelList m_pauseAction;
    ActionList m_unpauseAction;

    /// <summary>
    /// Built once into the show and boss-finish trees; SetupBossIcon swaps their inner action per
    /// boss, so the trees never need rebuilding.
    /// </summary>
    WrapAction m_bossExtraAnimation;
    WrapAction m_bossExtraHideAnimation;


    ScaleInterpolation m_scaleUpPlayIconUnpause;


    /// <summary>
    /// Starting radius shared by the icon's outer circle contour and the wave ring, which both
    /// return to it on every show.
    /// </summary>
    float initialCircleRadius = 0.16f;
    public float waveCircleThickness = 0.03f;
    public float waveCircleOutRadius = 1f;
    public float waveCircleInRadius = 0.97f;



    /// <summary>
    /// Hide-time burst of the ring pieces. SetupCounter arms it once the ring is shown;
    /// AnimationSetup and both explode setups disarm it. Hiding during the countdown therefore
    /// bursts the pieces, while hiding after the finish leaves them alone.
    /// </summary>
    GenericConditinalAction m_explodeCountdownsOnHide;

    ActionList m_quickShow;

    public float animationTime = 0.8f;

    /// <summary>
    /// Count serves as the "no boss" value, and IsBossBattleConditionalAction and AnimationSetup
    /// test against it.
    /// </summary>
    BossIconsInfo.BossName m_currentBoss = BossIconsInfo.BossName.Count;

    public void Init() {
        
        // Boss data must be generated before numBosses and the boss indices below are read.
        BossIconsInfo.GenerateInfo();

        float roundedSizesX = 0.05f;

        // roundedSizesY = sqrt(0.75) * 0.5 ≈ 0.433, half the height of an equilateral triangle
        // with side 1. With the 0.1 offset the points are top (-0.333, 0.5), right (0.533, 0) and
        // left (-0.333, -0.5): a right-pointing triangle of side 1, shifted 0.1 to the right.
        float roundedSizesY = Mathf.Sqrt(.75f)*.5f;
        float trianglePosOffset = 0.1f;

        float bonesOffset = 0.32f;

        // Filling every slot with Action.dummy lets SetupBossIcon assign any boss's entry to a
        // WrapAction without null checks.
        m_bossesExtraActions = new Action[BossIconsInfo.numBosses];
		m_bossesHideExtraActions = new Action[BossIconsInfo.numBosses];

        for (int i = 0; i < BossIconsInfo.numBosses; i++) {
            m_bossesExtraActions[i] = Action.dummy;
            m_bossesHideExtraActions[i] = Action.dummy;
        }

        {
            // Hanger extra: after a 0.3 s wait, the aux circle is switched on and scaled from 0 to
            // 1 over 0.2 s; its hide counterpart fades the circle's alpha to 0.
            ActionParallelList parallel = new ActionParallelList();
            parallel.Add( new ActivateGameObject(m_auxCircle.gameObject, true));
            parallel.Add( new ScaleInterpolation(m_auxCircle.transform, 0f, 1f, 0.2f, Ease.OutQuad));

            ActionList sequence = new ActionList();
            sequence.Add(new WaitAction(0.3f));
            sequence.Add(parallel);
            m_bossesExtraActions[BossIconsInfo.GetBossIndex(BossIconsInfo.BossName.Hanger)] = sequence;
        }

        m_bossesHideExtraActions[BossIconsInfo.GetBossIndex(BossIconsInfo.BossName.Hanger)] = new ColorAlphaObjectInterpolation(m_auxCircle, 0f, 0.2f, Ease.OutQuad);

        

        // Both bones start at width 0, so they are invisible until bonesBlackSoul widens them to
        // 0.68.
        roundedSquareContourBoneA = new QuadRoundedCornersContour();
        roundedSquareContourBoneA.cornerRadius = 0.014f;
        roundedSquareContourBoneA.width = 0f;
        roundedSquareContourBoneA.height = 0.04f;

        roundedSquareContourBoneB = new QuadRoundedCornersContour();
        roundedSquareContourBoneB.cornerRadius = 0.014f;
        roundedSquareContourBoneB.width = 0f;
        roundedSquareContourBoneB.height = roundedSquareContourBoneA.height;

 
        // Same triangle as the outer one; it is used as the inner (hole) contour in the explosion,
        // where it scales from 0 to 1.6.
        circleContourInB = new TriangleRoundedCornersContour();
        circleContourInB.cornerRadius = roundedSizesX;
        circleContourInB.topPos = new Vector3(-roundedSizesY + trianglePosOffset, 0.5f,0f);
        circleContourInB.rightPos = new Vector3(roundedSizesY + trianglePosOffset,0f,0f);
        circleContourInB.leftPos = new Vector3(-roundedSizesY + trianglePosOffset, -0.5f,0f);

        triangleContourOutB = new TriangleRoundedCornersContour();
        triangleContourOutB.cornerRadius = roundedSizesX;
        triangleContourOutB.topPos = new Vector3(-roundedSizesY + trianglePosOffset, 0.5f,0f);
        triangleContourOutB.rightPos = new Vector3(roundedSizesY + trianglePosOffset,0f,0f);
        triangleContourOutB.leftPos = new Vector3(-roundedSizesY + trianglePosOffset, -0.5f,0f);
        
        circleContourOutA = new CircleContour();
        circleContourOutA.radious = initialCircleRadius;
        // Both circle contours take the triangle's vertex count, so each circle is passed to
        // SetOutContours or SetInContours alongside a triangle with as many vertices.
        circleContourOutA.numSegments = triangleContourOutB.numShapeVertices;
        // Rotated 60°; SetupExplode gives circleContourInA the same rotation.
        circleContourOutA.transform.Rotate(Vector3.forward * 60);

        circleContourInA = new CircleContour();
        circleContourInA.radious = 0f;
        circleContourInA.numSegments = triangleContourOutB.numShapeVertices;
        

        m_playIcon.SetOutContours(circleContourOutA, triangleContourOutB);
        m_playIcon.transform.SetParentAndReset(transform);
        // The icon starts at zero scale and is grown by expandToFlatIcon.
        m_playIcon.transform.localScale = Vector3.zero;
        m_playIcon.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
        
        m_squareBoneA.SetOutContour(roundedSquareContourBoneA);
        m_squareBoneA.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
        m_squareBoneA.transform.Rotate(Vector3.forward * 28);
        
        m_squareBoneB.SetOutContour(roundedSquareContourBoneB);
        m_squareBoneB.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
        m_squareBoneB.transform.Rotate(Vector3.back * 28);
                
        m_waveCircleA.numSegments = 96;
        
        m_waveCircleA.outRadius = initialCircleRadius;
        // The wave ring starts 0.02 thick around the icon's 0.16 radius and stays hidden until
        // waveInitAnimation switches it on.
        m_waveCircleA.inRadius = initialCircleRadius - 0.02f;
        m_waveCircleA.Init();
        m_waveCircleA.gameObject.SetActive(false);
       

        m_countDownCircles = CircleOfCircles.GenerateGameObject();
        m_countDownCircles.outRadius = 1f;
        m_countDownCircles.inRadius = 0.97f;
        // Each piece spans 2π/3 radians, so three equal pieces close a full ring of radii 0.97 to
        // 1.
        m_countDownCircles.minSubCircleSize = Mathf.PI*2f/3f;
        m_countDownCircles.maxSubCircleSize = m_countDownCircles.minSubCircleSize;
        m_countDownCircles.numSegmentsPerSubCircle = 32;
        m_countDownCircles.numSubCircles = 3;
        m_countDownCircles.Init();
        m_countDownCircles.gameObject.SetActive(false);
        m_countDownCircles.transform.SetParentAndReset(transform);


        m_auxCircle.numSegments = 32;
        // 0.32 * 0.3333 ≈ 0.107, a filled disc because inRadius is 0.
        m_auxCircle.outRadius = bonesOffset * 0.3333f;
        m_auxCircle.inRadius = 0f;
        m_auxCircle.Init();
        // A material instance of its own, built from the transparent shader, so alpha fades on
        // this circle act on it alone.
        m_auxCircle.GetComponent<Renderer>().material = new Material(lemon.ShaderUtils.transparentDiffuse);
        m_auxCircle.gameObject.SetActive(false);
       

        
        // Must come before GenerateAnimations, which wraps these lists in ExecuteActions; it needs
        // m_countDownCircles to exist already.
        onCountDownPiece = new ActionParallelList[m_countDownCircles.numSubCircles];
        for (int i = 0; i < m_countDownCircles.numSubCircles; i++) {
            onCountDownPiece[i] = new ActionParallelList();
        }

        GenerateAnimations();
    }

    /// <summary>
    /// Runs at the start of every show to undo what the previous run changed. It places the icon
    /// and bones for the boss or no-boss case, recolours with the palette's special colour and
    /// restores contours, widths and ring radii.
    /// </summary>
    void AnimationSetup() {
        m_explodeCountdownsOnHide.condition = false;

        if (m_currentBoss != BossIconsInfo.BossName.Count ) {
            BossIconsInfo.IconInfo bossInfo = BossIconsInfo.GetBossInfo(m_currentBoss);
            m_playIcon.transform.localScale = Vector3.zero;
            m_playIcon.transform.localPosition = bossInfo.headOffset;
            m_squareBoneA.transform.localScale = Vector3.one;
            m_squareBoneB.transform.localScale = Vector3.one;
            m_squareBoneA.transform.localPosition = bossInfo.bonesOffset;
            m_squareBoneB.transform.localPosition = bossInfo.bonesOffset;

            // On boss levels the aux circle sits 0.2 above the centre; otherwise it is centred.
            m_auxCircle.transform.localPosition = new Vector3(0f, 0.2f, 0f);

        } else {
            m_playIcon.transform.localScale = Vector3.zero;
            m_playIcon.transform.localPosition = Vector3.zero;
            m_squareBoneA.transform.localScale = Vector3.one;
            m_squareBoneB.transform.localScale = Vector3.one;

            m_auxCircle.transform.localPosition = Vector3.zero;

        }
        
        Color col = StyleManager.currentPalette.special;
        
        m_playIcon.color = col;
                
        m_waveCircleA.color = col;   
        
        m_countDownCircles.color = col;
        m_auxCircle.color = col;
        m_auxCircle.gameObject.SetActive(false);


        // SetupBossIcon and SetupExplode replace the icon's contours, so the circle-to-triangle
        // pair is restored and the hole contours are cleared here.
        m_playIcon.SetOutContours(circleContourOutA, triangleContourOutB);
        // The hole triangle goes back to 0 and the outer one to 1 after the explosion scaled both
        // to 1.6.
        circleContourInB.transform.localScale = Vector3.zero;
        triangleContourOutB.transform.localScale = Vector3.one;
        
        
        m_playIcon.SetInContours(null, null);

        circleContourOutA.radious =initialCircleRadius;
        
        roundedSquareContourBoneA.width = 0f;
        roundedSquareContourBoneB.width = 0f;

        m_waveCircleA.gameObject.SetActive(false);
        m_countDownCircles.gameObject.SetActive(false);


        // Explosions push each piece to radius about 2, so the 0.97 to 1 ring is restored before
        // the next countdown.
        for (int i = m_countDownCircles.numSubCircles-1; i >= 0; i--) {
            m_countDownCircles.subCircles[i].outRadius = waveCircleOutRadius;
            m_countDownCircles.subCircles[i].inRadius = waveCircleInRadius;
        }

        
    }

    /// <summary>
    /// On coop-waves boss levels the wave ring is tinted halfway from enemy to background and the
    /// pieces turn enemy-coloured; otherwise the ring is halfway from special to background and the
    /// pieces keep the special colour set in AnimationSetup.
    /// </summary>
    void SetupCounter() {
        if (LevelManager.current.isBoss && GameMode.current == Game.coopWaves) {
            m_waveCircleA.color = Color.Lerp(StyleManager.currentPalette.enemy, StyleManager.currentPalette.background, 0.5f);
            m_countDownCircles.color = StyleManager.currentPalette.enemy;
        } else {
            m_waveCircleA.color = Color.Lerp(StyleManager.currentPalette.special, StyleManager.currentPalette.background, 0.5f);
        }
        m_countDownCircles.gameObject.SetActive(true); 
        m_explodeCountdownsOnHide.condition = true;
    }


    /// <summary>
    /// Swaps the play icon's shape for the current boss's outline and optional hole contour, resets
    /// the circle radii and loads the boss's extra show and hide actions into their WrapActions.
    /// </summary>
    void SetupBossIcon() {

        BossIconsInfo.IconInfo bossIconInfo = BossIconsInfo.GetCurrentBossInfo();
        // An unknown boss (Count) takes the Dasher's extras, as its icon falls back to the Dasher's.
        int index = BossIconsInfo.GetCurrentBossIndex() % BossIconsInfo.numBosses;
        m_playIcon.SetOutContour(bossIconInfo.outContour);
        if (bossIconInfo.inContour != null)
        {
            // The boss hole is paired with circleContourInA at radius 0, which is assigned on the
            // next line.
            m_playIcon.SetInContours(bossIconInfo.inContour, circleContourInA);
        }
        circleContourInA.radious = 0f;
        circleContourOutA.radious = initialCircleRadius;

        m_bossExtraAnimation.action = m_bossesExtraActions[index];
        m_bossExtraHideAnimation.action = m_bossesHideExtraActions[index];


        // Bones and aux circle take the enemy colour; SetupCounter runs later and does not touch
        // them.
        m_squareBoneA.color = StyleManager.currentPalette.enemy;
        m_squareBoneB.color = StyleManager.currentPalette.enemy;
        m_auxCircle.color = StyleManager.currentPalette.enemy;
        m_squareBoneA.gameObject.SetActive(true);
        m_squareBoneB.gameObject.SetActive(true);

    }

    /// <summary>
    /// Turns the icon into a hollow shape for the non-boss finish. Circle radii jump to 1.8 and the
    /// hole triangle (scaled from 0 by difAnim) opens the icon. The hide burst is disarmed because
    /// the pieces have already been used.
    /// </summary>
    void SetupExplode() {
        m_playIcon.SetInContours(circleContourInA, circleContourInB);
        // The rotation is reset before rotating, so repeated runs do not add up past 60°.
        circleContourInA.transform.rotation = Quaternion.identity;
        circleContourInA.transform.Rotate(Vector3.forward * 60);
        circleContourInA.radious = 1.8f;
        circleContourOutA.radious = 1.8f;
        m_explodeCountdownsOnHide.condition = false;
    }

    /// <summary>
    /// The boss finish only has to disarm the hide burst; its movement is done by parallelHasBossB.
    /// </summary>
    void SetupExplodeBoss() {
        m_explodeCountdownsOnHide.condition = false;
    }

    /// <summary>
    /// Expands the icon and jumps straight to the non-boss explosion, with no countdown ring.
    /// </summary>
    public Action QuickShow() {
        return m_quickShow;
    }

    public Action OnPause() {
        return m_pauseAction;
    }

    public Action OnUnpause() {
        return m_unpauseAction;
    }

    /// <summary>
    /// Builds every action tree from the fields set in Init. Most timings scale with animationTime;
    /// with the default 0.8 the icon grows in 0.336 s, blends over 0.464 s, the wave ring opens
    /// over 1.12 s and the explosion lasts 0.272 s.
    /// </summary>
    public void GenerateAnimations() {

        float expansionForCirclesOut = .08f;
        
        
        float playIconForBossExpand = animationTime*0.42f;
        float playIconForBossExpandOvershoot = animationTime - playIconForBossExpand;

        float countdownTimeExplosion = animationTime * 1.4f;
        float durationPlayExplosion = animationTime * 0.34f;
        
        // Its OnStart picks m_currentBoss before the children run; both m_show and m_quickShow
        // reuse this one instance.
        SetupAndActionParallelist expandToFlatIcon = new SetupAndActionParallelist(this);
        expandToFlatIcon.Add(m_playIcon.GenerateSetBlendAction(0f));
        expandToFlatIcon.Add(new ScaleInterpolation(m_playIcon.transform, Vector3.zero, Vector3.one,      playIconForBossExpand, Ease.OutBack));
        expandToFlatIcon.Add(new ExecuteAction(onExpandToPlay));
        // The blend runs 0 to 1 alongside the scale-up, moving the outline between the two
        // contours given to SetOutContours.
        expandToFlatIcon.Add(new Shape.InterpolateBlend (m_playIcon, 0.0f, 1.0f, playIconForBossExpandOvershoot, Ease.OutQuadCubic));
        
        ActionParallelList waveInitAnimation = new ActionParallelList();
        waveInitAnimation.Add(new ActivateGameObject(m_waveCircleA.gameObject, true));
        // Takes the wave ring from the icon-sized radii (0.13 to 0.16) out to the full 0.97 to 1
        // ring over countdownTimeExplosion.
        waveInitAnimation.Add( new Circle.ExpandCircleAction(m_waveCircleA, 
                                                                    initialCircleRadius - waveCircleThickness, 
                                                                    initialCircleRadius, 
                                                                    waveCircleInRadius, 
                                                                    waveCircleOutRadius, countdownTimeExplosion, 1.04f, 0f, Ease.OutBackLight));
        
        float explodeCircleOffset = 0f;

        ActionParallelList waveAnimationOutA = new ActionParallelList();
        ActionParallelList waveAnimationOutA_B = new ActionParallelList();
        
        int index = 0;
        float expandMaxScale = 1.04f;
        // Runs over the pieces from last to first. index counts steps 0, 1, 2 and drives
        // onCountDownPiece, while explodeCircleOffset schedules the steps at 0, 0.5 and 1.0 s with
        // the default countDownTime.
        for (int i = m_countDownCircles.numSubCircles-1; i >= 0; i--) {

            // With three pieces, i = 2, 1, 0 gives indexRelated = 0, 2, 1, so the pieces explode
            // in the order 0, 2, 1.
            int indexRelated = (i + 1) % m_countDownCircles.numSubCircles;
            ActionParallelList set = new ActionParallelList(4);
            
            ActionList bounce = new ActionList();
            // Each step bumps the icon from scale 1 to 1.04 over 0.08 s and back over 0.0224 s.
            bounce.Add(new ScaleInterpolation(m_playIcon.transform, 1f, expandMaxScale, expansionForCirclesOut, Ease.OutQuad));
            bounce.Add(new ScaleInterpolation(m_playIcon.transform, expandMaxScale, 1f, expansionForCirclesOut * 0.28f, Ease.Linear));
            

            // Expands the piece from 0.97 to 1 out to about 2 over animationTime * 4.
            Action expandCout = new Circle.ExpandCircleAction(m_countDownCircles.subCircles[indexRelated]      , waveCircleInRadius, waveCircleOutRadius, waveCircleOutRadius*2.0f*1.001f, waveCircleOutRadius*2.0f, animationTime*4f, 1f, 0f, Ease.Explosion);
            // The same wrapper instance goes into both this step and the hide burst list, so both
            // paths drive one object for each piece.
            ExecuteIfNotActicve executeWhenExpandWhenWasntActive = new ExecuteIfNotActicve(
                expandCout);

            waveAnimationOutA_B.Add(executeWhenExpandWhenWasntActive);
            
            set.Add(bounce);
            set.Add(new ExecuteAction(onCountDownPieceGeneral));
            set.Add(new ExecuteAction(onCountDownPiece[index]));
            
            set.AddWithDelay(executeWhenExpandWhenWasntActive, 0.05f);
            
            // After the loop explodeCircleOffset is 1.5 s (three steps of 0.5), which is the time
            // the finish is scheduled below.
            waveAnimationOutA.AddWithDelay(set, explodeCircleOffset);
            explodeCircleOffset += countDownTime;
            index++;
        }

        // All-at-once variant: one bounce, both event lists, and all three pieces exploding
        // together 0.05 s later.
        ActionParallelList waveAnimationOutA_C = new ActionParallelList(4);
        float expandMaxScaleC = 1.04f;
        

        ActionList bounceC = new ActionList();
        bounceC.Add(new ScaleInterpolation(m_playIcon.transform, 1f, expandMaxScaleC, expansionForCirclesOut, Ease.OutQuad));
        bounceC.Add(new ScaleInterpolation(m_playIcon.transform, expandMaxScaleC, 1f, expansionForCirclesOut * 0.28f, Ease.Linear));


        ActionParallelList waveAnimationOutA_D = new ActionParallelList();
		for (int i = m_countDownCircles.numSubCircles-1; i >= 0; i--) {
            waveAnimationOutA_D.Add(new Circle.ExpandCircleAction(m_countDownCircles.subCircles[i]
                                                                    , waveCircleInRadius
                                                                    , waveCircleOutRadius
                                                                    , waveCircleOutRadius * 2.0f * 1.001f
                                                                    , waveCircleOutRadius * 2.0f
                                                                    , animationTime * 4f, 1f, 0f, Ease.Explosion));
        }
        ExecuteIfNotActicve waveAnimationOutB = new ExecuteIfNotActicve(waveAnimationOutA_D);
        waveAnimationOutA_C.Add(bounceC);
        waveAnimationOutA_C.Add(new ExecuteAction(onCountDownPieceGeneral));
        waveAnimationOutA_C.Add(new ExecuteAction(onCountDownAllPieceAtOnce));
        waveAnimationOutA_C.AddWithDelay(waveAnimationOutB, 0.05f);



        

        // Chooses between the all-at-once countdown and the staggered one, by a condition held in
        // FastForwardIconManager.
        FastForwardIconManager.IsActiveAndFFdignConditionalAction test = new FastForwardIconManager.IsActiveAndFFdignConditionalAction(waveAnimationOutA_C, waveAnimationOutA, 1.4f);

        Action expandA =  new Circle.ExpandCircleAction(m_waveCircleA
                                                        , waveCircleInRadius
                                                        , waveCircleOutRadius
                                                        , waveCircleOutRadius * 2.0f
                                                        , waveCircleOutRadius * 2.0f, animationTime * 1.4f, 1f, 0f, Ease.Explosion);


        // Non-boss finish: over 0.272 s the icon scales to 1.2, the hole triangle grows from 0 and
        // the outer triangle from 1 to 1.6, and the icon fades out. The wave ring explodes 0.02 s
        // in, and onStartList fires.
        ActionParallelList difAnim = new ActionParallelList();
        difAnim.Add(new DelegateAction(SetupExplode));
        difAnim.Add(new ScaleInterpolation(m_playIcon.transform, Vector3.one, Vector3.one * 1.2f, durationPlayExplosion, Ease.Linear));
        difAnim.Add(new ScaleInterpolation(circleContourInB.transform, 0, 1.6f, durationPlayExplosion, Ease.OutQuad));
		difAnim.Add(new ScaleInterpolation(triangleContourOutB.transform, 1, 1.6f, durationPlayExplosion, Ease.OutQuad));
        difAnim.Add(new ColorAlphaObjectInterpolation(m_playIcon, 0f, durationPlayExplosion, Ease.Linear));
        // Contours are forced to update for the whole duration while only their transforms change.
        difAnim.Add(new Contour.ForceUpdateAction(circleContourInB, durationPlayExplosion));
		difAnim.Add(new Contour.ForceUpdateAction(triangleContourOutB, durationPlayExplosion));
        difAnim.AddWithDelay(new Circle.ExpandCircleAction(  m_waveCircleA
                                                                , waveCircleInRadius
                                                                , waveCircleOutRadius
                                                                , waveCircleOutRadius * 2.0f
                                                                , waveCircleOutRadius * 2.0f, animationTime * 1.4f, 1f, 0f, Ease.Explosion), 0.02f);
        difAnim.Add(new ExecuteAction(onStartList));



		// Boss bones fade out and rise 0.2 over 0.2 s.
		ActionParallelList parallelHasBoss = new ActionParallelList();
        parallelHasBoss.Add( new ColorAlphaObjectInterpolation(m_squareBoneA, 0f, 0.2f, Ease.OutQuad));
        parallelHasBoss.Add( new ColorAlphaObjectInterpolation(m_squareBoneB, 0f, 0.2f, Ease.OutQuad));
        parallelHasBoss.Add( new PositionInterpolationRelative(m_squareBoneA.transform, Vector3.up * 0.2f, 0.2f, Ease.OutQuad));
        parallelHasBoss.Add( new PositionInterpolationRelative(m_squareBoneB.transform, Vector3.up * 0.2f, 0.2f, Ease.OutQuad));


        

        m_bossExtraHideAnimation = new WrapAction();


		// Boss finish: the icon fades and rises, the boss hide extra plays, the bones follow after
		// 0.04 s, the wave ring explodes after 0.02 s and onStartList fires.
		ActionParallelList parallelHasBossB = new ActionParallelList();
        parallelHasBossB.Add(new DelegateAction(SetupExplodeBoss));
        parallelHasBossB.Add( new ColorAlphaObjectInterpolation(m_playIcon, 0f, 0.2f, Ease.OutQuad));
        parallelHasBossB.Add( new PositionInterpolationRelative(m_playIcon.transform, Vector3.up * 0.2f, 0.2f, Ease.OutQuad));
        parallelHasBossB.Add(m_bossExtraHideAnimation);
        
        parallelHasBossB.AddWithDelay(parallelHasBoss, 0.04f);
        parallelHasBossB.AddWithDelay(expandA, 0.02f);
        parallelHasBossB.Add(new ExecuteAction(onStartList));

        // In the trailer state the finish moves earlier: 1.5 - 1.08 = 0.42 s after the countdown
        // starts.
        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerImpossibleIsNothing) {
            explodeCircleOffset -= 1.08f;
        }

        // The finish is chosen per run by whether a boss is set, in both countdown variants, at
        // the same offset.
        waveAnimationOutA.AddWithDelay( new IsBossBattleConditionalAction(this, parallelHasBossB, difAnim), explodeCircleOffset);
        
        waveAnimationOutA_C.AddWithDelay(new IsBossBattleConditionalAction(this, parallelHasBossB, difAnim), explodeCircleOffset);

        // SetupBossIcon must run before the WrapAction starts, because it loads that WrapAction's
        // inner action.
        ActionList playIconBossBonesAppear = new ActionList();

        m_bossExtraAnimation = new WrapAction();
        playIconBossBonesAppear.Add(new DelegateAction(SetupBossIcon));
        playIconBossBonesAppear.Add(m_bossExtraAnimation);



		// Boss morph: the icon blends from 1 back to 0 into the boss outline and turns
		// enemy-coloured over 0.6 s, and the wave ring follows after 0.1 s. The bones widen to
		// 0.68 starting at 0.2 s and 0.5 s.
		ActionParallelList bonesBlackSoul = new ActionParallelList();
        bonesBlackSoul.Add(playIconBossBonesAppear);
        bonesBlackSoul.Add(new Shape.InterpolateBlend(m_playIcon, 1.0f, 0f, 0.6f, Ease.OutQuadCubic));
        bonesBlackSoul.Add(new StyleManager.ColorFHObjectInterpolation(m_playIcon, Palette.ColorType.Enemy, 0.6f, Ease.OutQuadCubic));
        bonesBlackSoul.AddWithDelay(new StyleManager.ColorFHObjectInterpolation(m_waveCircleA, Palette.ColorType.Enemy, 0.4f, Ease.OutQuad), 0.1f);


        bonesBlackSoul.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(roundedSquareContourBoneA, 0.68f, 0.4f, Ease.InCubic), 0.2f);
        bonesBlackSoul.AddWithDelay(new QuadRoundedCornersContour.WidthInterpolation(roundedSquareContourBoneB, 0.68f, 0.4f, Ease.InCubic), 0.5f);
        

        ActionList bossAppearSequence = new ActionList();
        bossAppearSequence.Add(new WaitAction(0.2f));

        bossAppearSequence.Add(bonesBlackSoul);
        
        bossAppearSequence.Add(new WaitAction(0.4f));



        
        
        // Show body in order: open the wave ring, morph into the boss icon when a boss is set,
        // reveal and arm the ring pieces, wait 0.4 s, then count down.
        ActionList showGenericA = new ActionList();
        showGenericA.Add(waveInitAnimation);
        showGenericA.Add(new IsBossBattleConditionalAction(this, bonesBlackSoul, Action.dummy));


        showGenericA.Add(new DelegateAction(SetupCounter));
        showGenericA.Add(new WaitAction(0.4f));

        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerImpossibleIsNothing) {
            showGenericA.Add(waveAnimationOutA_C);
        } else {
            showGenericA.Add(test);
        }
        
        // The hide burst runs waveAnimationOutA_B when its condition is true and does nothing
        // otherwise; the setup methods toggle that condition.
        m_explodeCountdownsOnHide = new GenericConditinalAction(waveAnimationOutA_B, Action.dummy);

        float hideDuration = 0.18f;

        // First hide phase over 0.18 s: fire onHide, blend the icon back, shrink the wave ring to
        // the icon radius, and burst the pieces if armed.
        ActionParallelList hideGenericSetA = new ActionParallelList();
        hideGenericSetA.Add(new ExecuteAction(onHide));
        hideGenericSetA.Add(new Shape.InterpolateBlend(m_playIcon, 0.0f, hideDuration, Ease.OutQuadCubic));
        hideGenericSetA.Add(new Circle.ExpandCircleAction(m_waveCircleA, initialCircleRadius - waveCircleThickness, initialCircleRadius, hideDuration, 1f, 0f, Ease.InQuad) );
        hideGenericSetA.Add(m_explodeCountdownsOnHide);


        // Scale-downs start from whatever scale the icon and bones have when the hide starts, for
        // example mid-bounce or paused.
        ScaleInterpolation scaleFlowerHide = new ScaleInterpolation(m_playIcon.transform, Vector3.zero, hideDuration, Ease.InBack);
        scaleFlowerHide.useCurrentValueAsStart = true;

        ScaleInterpolation scaleSquare0Hide = new ScaleInterpolation(m_squareBoneA.transform, Vector3.zero, hideDuration, Ease.InBack);
        scaleSquare0Hide.useCurrentValueAsStart = true;

        ScaleInterpolation scaleSquare1Hide = new ScaleInterpolation(m_squareBoneB.transform, Vector3.zero, hideDuration, Ease.InBack);
        scaleSquare1Hide.useCurrentValueAsStart = true;

        ActionParallelList iconHidingScaleSequenceB = new ActionParallelList();
        iconHidingScaleSequenceB.Add(scaleFlowerHide);
        iconHidingScaleSequenceB.Add(scaleSquare0Hide);
        iconHidingScaleSequenceB.Add(scaleSquare1Hide);
        iconHidingScaleSequenceB.Add(new ActivateGameObject(m_waveCircleA.gameObject, false));
        iconHidingScaleSequenceB.Add(new ActivateGameObject(m_squareBoneA.gameObject, false));
        iconHidingScaleSequenceB.Add(new ActivateGameObject(m_squareBoneB.gameObject, false));

        
        
        // The scale-down phase starts only after the first phase ends.
        ActionList hideListA = new ActionList();
        hideListA.Add(hideGenericSetA);
        hideListA.Add(iconHidingScaleSequenceB);
        
        // m_show belongs to the base class. AnimationSetup runs before expandToFlatIcon is added,
        // and the countdown body is delayed.
        m_show.Add(new ExecuteAction(onShow));
        m_show.Add(new DelegateAction(AnimationSetup));
        m_show.Add(expandToFlatIcon);
        if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerImpossibleIsNothing) {

            // The delay is 0.8 * 0.42 * 0.24 ≈ 0.0806 s normally and a further 0.3 of that (≈
            // 0.0242 s) in the trailer state.
            m_show.AddWithDelay(showGenericA, animationTime * 0.42f * 0.24f * 0.3f);
        } else {
            m_show.AddWithDelay(showGenericA, animationTime * 0.42f * 0.24f);
        }
		m_hide.Add(hideListA);
        
        m_quickShow = new ActionList();
        m_quickShow.Add(expandToFlatIcon);
        m_quickShow.Add(new WaitAction(0.2f));
        m_quickShow.Add(difAnim);

        m_pauseAction = new ActionParallelList();
        m_pauseAction.timeMode = TimeMode.Real;

        m_unpauseAction = new ActionList();
        m_unpauseAction.timeMode = TimeMode.Real;
        
        // Each of pause and unpause first stops the other, so toggling quickly does not leave both
        // scaling the same transforms.
        m_pauseAction.Add(new StopAction(m_unpauseAction));
        m_unpauseAction.Add(new StopAction(m_pauseAction));


        ScaleInterpolation scaleFlowerPause = new ScaleInterpolation(m_playIcon.transform, Vector3.zero, 0.1f, Ease.OutQuad);
        scaleFlowerPause.useCurrentValueAsStart = true;
        
        ScaleInterpolation scaleSquare0Pause = new ScaleInterpolation(m_squareBoneA.transform, Vector3.zero, 0.1f, Ease.OutQuad);
        scaleSquare0Pause.useCurrentValueAsStart = true;

        ScaleInterpolation scaleSquare1Pause = new ScaleInterpolation(m_squareBoneB.transform, Vector3.zero, 0.1f, Ease.OutQuad);
        scaleSquare1Pause.useCurrentValueAsStart = true;

        
        // Records the icon's current scale before it shrinks; unpause grows it back to that
        // recorded value.
        m_pauseAction.Add(new DelegateAction(OnPauseSetUp));
        m_pauseAction.Add(scaleFlowerPause);
        m_pauseAction.Add(scaleSquare0Pause);
        m_pauseAction.Add(scaleSquare1Pause);
        
        // The -1 end is replaced by OnPauseSetUp at the start of each pause.
        float scale = -1f;
        
        ActionParallelList resumeScaleSequence = new ActionParallelList();

        m_scaleUpPlayIconUnpause = new ScaleInterpolation(m_playIcon.transform, scale, 0.2f, Ease.OutQuad);
        m_scaleUpPlayIconUnpause.useCurrentValueAsStart = true;
        
        ScaleInterpolation scaleSquare0Unpause = new ScaleInterpolation(m_squareBoneA.transform, Vector3.one, 0.2f, Ease.OutQuad);
        scaleSquare0Unpause.useCurrentValueAsStart = true;

        ScaleInterpolation scaleSquare1Unpause = new ScaleInterpolation(m_squareBoneB.transform, Vector3.one, 0.2f, Ease.OutQuad);
        scaleSquare1Unpause.useCurrentValueAsStart = true;

        resumeScaleSequence.Add(m_scaleUpPlayIconUnpause);
        resumeScaleSequence.Add(scaleSquare0Unpause);
        resumeScaleSequence.Add(scaleSquare1Unpause);
        
        // After a 0.12 s wait the icon returns to its recorded scale and the bones return to 1
        // over 0.2 s.
        m_unpauseAction.Add(new WaitAction(0.12f));
        m_unpauseAction.Add(resumeScaleSequence);


        

    }
    /// <summary>
    /// The icon's scale may be mid-bounce or mid-growth when pause begins, so its actual value is
    /// captured instead of assuming 1.
    /// </summary>
    void OnPauseSetUp() {
        m_scaleUpPlayIconUnpause.end = m_playIcon.transform.localScale;
    }

    /// <summary>
    /// Its condition is true when a boss is set for the current run, and in every use here the boss
    /// branch is passed first.
    /// </summary>
    public class IsBossBattleConditionalAction : ConditionalAction {
        public PlayCountDown playCountDown;
        public IsBossBattleConditionalAction(PlayCountDown playCountDown, Action actionA, Action actionB) : base(actionA, actionB) {
            this.playCountDown = playCountDown;
        }
        protected override bool ConditionCheck()
        {
            return playCountDown.m_currentBoss!= BossIconsInfo.BossName.Count;
        }
    }


    
    /// <summary>
    /// Parallel list that resets m_currentBoss to Count when it starts, and sets it to the level's
    /// boss on coop-waves boss levels. The choice made here governs every boss check later in the
    /// same run.
    /// </summary>
    class SetupAndActionParallelist : ActionParallelList
    {
        PlayCountDown playCountDown;
        public SetupAndActionParallelist(PlayCountDown playCountDown){
            this.playCountDown = playCountDown;
        }
        protected override void OnStart()
        {
            playCountDown.m_currentBoss = BossIconsInfo.BossName.Count;
            if (LevelManager.current.isBoss && GameMode.current == Game.coopWaves) {
                playCountDown.m_currentBoss = BossIconsInfo.GetCurrentLevelBoss();
            }
            // The boss is set before the children start, so they already see this run's value.
            base.OnStart();
        }

    }

}
}
