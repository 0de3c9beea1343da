/*
 * Plays a short scripted scene that shows off a newly unlocked game mode or palette, using its own
 * offscreen actors: a background plane, a zone, four player copies, a square mark, a pickup and an
 * expanding circle. The constructor builds these actors once and hides them. Each run, OnStart
 * picks a branch from itemToUnlock, and the matching Prepare method places actors and either adds
 * timed keyframes or sets an action. Step then sends each frame to the matching Step method until
 * it returns Stopped. OnStop and OnFinish both call Clean, which hides every actor and returns the
 * borrowed pool platforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using flatHeroes;
using lemon;

namespace flatHeroes{
  [Serializable]
  public class UnlockModeCutscenes : CutsceneAction{

    /// <summary>
    /// Blend factor for the background colour in OnStart and PrepareZonesCutscene: 0.96 gives 96%
    /// background colour and 4% special colour.
    /// </summary>
    public float stripeColorPercentage = 0.96f;

    private GameObject m_backgroundPlane;
    private Zone m_zone;
    private WinerSquare m_squareMark;
    private PickUp m_pickUp;
    private List<Platform> m_platforms;
    private PlayerStats[] m_players;
    private Circle m_circleColorSwap;
    private ReplayScenario m_speedRunScenarioReplay;
    public Palette paletteToUnlock;
    public UnlockableManager.UnlockItem itemToUnlock;
    private StyleSwapperAction m_styleSwaper;


    /// <summary>
    /// Builds every actor once, parents it under m_world and leaves it inactive, so each run only
    /// repositions and shows what it needs.
    /// </summary>
    public UnlockModeCutscenes(CutsceneManager cutsceneManager) : base(cutsceneManager){
      float w = 40;
      m_backgroundPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
      m_backgroundPlane.name = "cutscene background";
      // The collider is removed so the large background plane takes no part in the physics of the
      // platforms and players placed in front of it.
      GameObject.Destroy(m_backgroundPlane.gameObject.GetComponent<Collider>());
      m_backgroundPlane.transform.parent = m_world.transform;
      m_backgroundPlane.transform.localScale = Vector3.one*w;
      // Pushes the plane one unit along +z, behind the actors, which sit at z near zero.
      m_backgroundPlane.transform.localPosition = Vector3.forward*1;
      m_backgroundPlane.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
      // Zone
      m_zone = Zone.GenerateGameObject();
      m_zone.transform.parent = m_world.transform;
      m_zone.SetState(Zone.State.Deactive);
      m_zone.transform.parent = m_world.transform;
      m_zone.transform.localPosition = Vector3.forward*0.01f;
      m_zone.gameObject.SetActive(false);
      // Player
      PlayerStats playerModel = Resources.Load("player",typeof(PlayerStats)) as PlayerStats;
      int numPlayers = PlayerManager.numPlayers;
      m_players = new PlayerStats[numPlayers];
      for(int i = 0 ; i < numPlayers ; ++i){
        // One actor per PlayerManager.numPlayers. The style swapper below and the zone and palette
        // branches index players 0 to 3 directly, so at least four players are needed here.
        m_players[i] = PlayerStats.Instantiate(playerModel);
        m_players[i].Init(i, null);
        m_players[i].gameObject.SetActive(false);
        m_players[i].transform.parent = m_world.transform;
        m_players[i].gameObject.name = "player actor " + i;
        m_players[i].SetMode(PlayerStats.Mode.Off);
        m_players[i].SetControllerIndex(-2);
        m_players[i].c_attackCircle.cameraManager = null;
        // Parks the player's chunks far along +x so they stay out of the scene until used.
        m_players[i].SetChunksPositionAndStop(Vector3.right*1100);
        // we remove the aibrain, we dont need that in this cutscene
        GameObject.Destroy(m_players[i].gameObject.GetComponent<PlayerAIBrain>());
      }
      // Square mark
      m_squareMark = WinerSquare.GenerateGameObject();
      m_squareMark.Init();
      m_squareMark.gameObject.SetActive(false);
      // Coin
      m_pickUp = PickUp.GenerateObject();
      m_pickUp.transform.parent = m_world.transform;
      m_pickUp.gameObject.name = "pickup actor";
      m_pickUp.gameObject.SetActive(false);
      // Circle color
      m_circleColorSwap = Circle.GenerateGameObject();
      m_circleColorSwap.transform.parent = m_world.transform;
      m_circleColorSwap.gameObject.SetActive(false);
      m_circleColorSwap.numSegments = 128;
      m_circleColorSwap.Init();

      // The whole scene is moved to x 500, away from the origin. Every Prepare method aims the
      // camera relative to this position.
      m_world.transform.position = Vector3.right*500;

      // platforms list
      m_platforms = new List<Platform>();

      // style swaper
      m_styleSwaper = new StyleSwapperAction();
      m_styleSwaper.updateBackgroundCorners = false;
      m_styleSwaper.camera = this.camera;
      // Registers each player renderer with the palette slot it should take when the palette
      // cutscene swaps colours.
      m_styleSwaper.AddObject(m_players[0].GetRenderer(),Palette.ColorType.Player1);
      m_styleSwaper.AddObject(m_players[1].GetRenderer(),Palette.ColorType.Player2);
      m_styleSwaper.AddObject(m_players[2].GetRenderer(),Palette.ColorType.Player3);
      m_styleSwaper.AddObject(m_players[3].GetRenderer(),Palette.ColorType.Player4);
    }


    /// <summary>
    /// Keyframes and the platform list are reset first because Clean returns platforms to the pool
    /// without clearing m_platforms. Every branch then prepares its actors and keyframes, and only
    /// after that does base.OnStart run.
    /// </summary>
    protected override void OnStart(){
      ClearKeyframes();
      m_platforms.Clear();
      // Background
      Color bgColor = Color.Lerp(StyleManager.Get().GetSpecialColor(),StyleManager.Get().GetBackgroundColour(),stripeColorPercentage);
      m_backgroundPlane.GetComponent<Renderer>().material.color = bgColor;
      // Players
      for(int i = 0 ; i < m_players.Length ; ++i){
        // Colours come from the current palette on every start, so a palette change between runs
        // shows up the next time.
        m_players[i].SetColor(StyleManager.currentPalette.players[i], false);
      }
      m_squareMark.SetColor(StyleManager.currentPalette.special);
      m_pickUp.SetColor(StyleManager.currentPalette.special);

      switch(itemToUnlock){
        case UnlockableManager.UnlockItem.GameModeZones: PrepareZonesCutscene(); break;
        case UnlockableManager.UnlockItem.GameModeCatch: PrepareCatchCutscene(); break;
        case UnlockableManager.UnlockItem.GameModeRunner: PrepareRunnerCutscene(); break;
        default:
        if(UnlockableManager.IsPalette(itemToUnlock)){
          PreparePaletteCutscene();
        }else if(UnlockableManager.IsSpeedRun(itemToUnlock)){
          PrepareSpeedrunCutscene();
        }else{
          // An item that matches no branch only logs an error here; Step then logs again and
          // returns Stopped.
          Debug.LogError("Not specific action for unlock " + itemToUnlock.ToString());
        }
        break;
      }

      base.OnStart();
    }
    /// <summary>
    /// StepZonesCutscene casts each entry of currentKeyFrames to this enum, so the n-th AddKeyFrame
    /// call in PrepareZonesCutscene stands for the n-th value here. The two lists must stay in the
    /// same order and have the same count.
    /// </summary>
    private enum CutsceneZonesKeyFrame{ ShowPlatform, LockPlatform, DropPlayer0, DropPlayer1, DropPlayer2, DropPlayer3, HidePlatform, DesactivePlatformCollision, Finish}
    // common clean action
    // it do a clean when ended and when stopped ( || )
    private void Clean(){
      // Deactive players
      for(int i = 0 ; i < m_players.Length ; ++i){
        // Velocity is reset only on non-kinematic bodies; rotation, scale and mode are then
        // restored so the next run starts from the constructor's state.
        if(!m_players[i].GetComponent<Rigidbody>().isKinematic){
          m_players[i].GetComponent<Rigidbody>().velocity = Vector3.zero;
          m_players[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        m_players[i].transform.rotation = Quaternion.identity;
        m_players[i].gameObject.SetActive(false);
        m_players[i].transform.localScale = Vector3.one*PlayerStats.defaultScale;
        m_players[i].SetMode(PlayerStats.Mode.Off);
        m_players[i].c_speedLines.TurnOff().Execute();
      }
      // Deactive zone
      m_zone.gameObject.SetActive(false);
      // return platforms to the pool
      for(int i = 0 ; i < m_platforms.Count; ++i){
        // Colliders are turned back on before pooling because the zones and runner branches
        // disable one.
        m_platforms[i].GetComponent<Collider>().enabled = true;
        InstancePoolManager<Platform>.Get().AddInstanceToPool(m_platforms[i]);
      }
      // Deactive square mark
      m_squareMark.gameObject.SetActive(false);
      // Deactive coin
      m_pickUp.gameObject.SetActive(false);
      // Specific
      switch(itemToUnlock){
        case UnlockableManager.UnlockItem.GameModeZones: CleanZonesCutscene(); break;
        case UnlockableManager.UnlockItem.GameModeCatch: CleanCatchCutscene(); break;
        case UnlockableManager.UnlockItem.GameModeRunner: CleanRunnerCutscene(); break;
        default:
        if(UnlockableManager.IsPalette(itemToUnlock)){
          CleanPalette();
        }else if(UnlockableManager.IsSpeedRun(itemToUnlock)){
          CleanSpeedrun();
        }
        break;
      }
    }
    /// <summary>
    /// Stop and finish share Clean, so the scene is torn down the same way whether it is cut short
    /// or runs to its end.
    /// </summary>
    protected override void OnStop(){
      Clean();
      base.OnStop();
    }
    protected override void OnFinish(){
      Clean();
      base.OnFinish();
    }

    /// <summary>
    /// Runs the shared base step first, then the item's own step. An item that fits no branch falls
    /// through to Stopped, which ends the cutscene.
    /// </summary>
    protected override ActionStatus Step(){
      base.Step();
      switch(itemToUnlock){
        case UnlockableManager.UnlockItem.GameModeZones: return StepZonesCutscene();
        case UnlockableManager.UnlockItem.GameModeCatch: return StepCatchCutscene();
        case UnlockableManager.UnlockItem.GameModeRunner: return StepRunnerCutscene();
        default:
        if(UnlockableManager.IsPalette(itemToUnlock)){
          return StepPaletteCutscene();
        }else if(UnlockableManager.IsSpeedRun(itemToUnlock)){
          return StepSpeedrunCutscene();
        }else{
          Debug.LogError("Undefined item");
        }
        break;
      }

      return ActionStatus.Stopped;
    }
      #region prepare
      /// <summary>
      /// Camera sits 9.3 units in front of the world with a 30 degree field of view. The zone is
      /// fixed at radius 1.2 in icon mode and shows the players as icons.
      /// </summary>
      private void PrepareZonesCutscene(){
        camera.fieldOfView = 30;
        cameraManager.SetCameraPosition(m_world.transform.position + Vector3.back*9.3f);

        m_zone.minRadius = 1.2f;
        m_zone.maxRadius = 1.2f;
        m_zone.thickness = 0.07f;
        m_zone.activeTime = 2.6f;
        m_zone.sleepTime = 12.345f; // we use this number so the zone dont appear by it solve
        m_zone.nextPosition = Vector3.zero;
        m_zone.mode = Zone.Mode.Icon;
        m_zone.iconPlayers = m_players;
        m_zone.SetState(Zone.State.Showing);
        m_zone.gameObject.SetActive(true);

        // Platform setup
        Platform platform = InstancePoolManager<Platform>.Get().GetInstance();
        platform.transform.localScale = new Vector3(1.8f,platform.transform.localScale.y,platform.transform.localScale.z);
        platform.Init(Vector3.up);
        platform.transform.parent = m_backgroundPlane.transform;
        // Position and kinematic state are changed between UnPin and Pin, so the platform is
        // pinned at its final spot 0.15 below the world centre.
        platform.UnPin();
        platform.GetComponent<Rigidbody>().isKinematic = true;
        platform.transform.position = Vector3.down*0.15f + m_world.transform.position;
        platform.Pin();
        platform.twoSidedMesh.SetFrontTransparent();
        platform.twoSidedMesh.SetRearTransparent();
        m_platforms.Add(platform);

        // Background
        Color bgColor = Color.Lerp(StyleManager.Get().GetSpecialColor(),StyleManager.Get().GetBackgroundColour(),stripeColorPercentage);
        m_backgroundPlane.GetComponent<Renderer>().material.color = bgColor;
        // Keyframes
        float t = 0,tt = 0.1f;
        AddKeyFrame(tt); t+=tt; AddKeyFrame(t);
        t+=tt; AddKeyFrame(t);
        t+=tt; AddKeyFrame(t);
        t+=tt; AddKeyFrame(t);
        t+=tt; AddKeyFrame(t);
        t+=1.4f; AddKeyFrame(t);
        t+=0.1f; AddKeyFrame(t);
        t+=1.3f; AddKeyFrame(t);
      }

      /// <summary>
      /// Handles every keyframe reached this step. Finish returns Stopped at once, so any keyframe
      /// after it in the list is not handled.
      /// </summary>
      private ActionStatus StepZonesCutscene(){
        for(int i = 0 ; i < currentKeyFrames.Count ; ++i){
          CutsceneZonesKeyFrame kf = (CutsceneZonesKeyFrame)currentKeyFrames[i];
          switch(kf){
            case CutsceneZonesKeyFrame.ShowPlatform:
              // Rotations are reset before the colour rotation so each run starts from the same
              // orientation.
              m_platforms[0].transform.rotation = Quaternion.identity;
              m_platforms[0].twoSidedMesh.transform.rotation = Quaternion.identity;
              m_platforms[0].RotateToColor(StyleManager.currentPalette.player3).Execute();
            break;
            case CutsceneZonesKeyFrame.LockPlatform:
            break;
            case CutsceneZonesKeyFrame.DropPlayer0:
              DropPlayer(0);
            break;
            case CutsceneZonesKeyFrame.DropPlayer1:
              DropPlayer(1);
            break;
            case CutsceneZonesKeyFrame.DropPlayer2:
              DropPlayer(2);
            break;
            case CutsceneZonesKeyFrame.DropPlayer3:
              DropPlayer(3);
            break;
            case CutsceneZonesKeyFrame.HidePlatform:
              // The platform first rotates to transparent; its collider is switched off one
              // keyframe later, 0.1 s after.
              m_platforms[0].RotateToTransparent().Execute();
            break;
            case CutsceneZonesKeyFrame.DesactivePlatformCollision:
              m_platforms[0].GetComponent<Collider>().enabled = false;
            break;
            case CutsceneZonesKeyFrame.Finish:
              return ActionStatus.Stopped;
          }
        }
        return ActionStatus.Started;
      }
      private void DropPlayer(int index){
        // With x 0.4 and xx -0.6, players 0 to 3 drop from y 3.5 at x -0.6, -0.2, 0.2 and 0.6,
        // evenly spaced around the centre.
        float x = 0.4f,xx = x*-1.5f,y = 3.5f;
        m_players[index].gameObject.SetActive(true);
        m_players[index].SetMode(PlayerStats.Mode.Player);
        m_players[index].transform.parent = m_world.transform;
        m_players[index].transform.localPosition = new Vector3(xx + x*index,y,0);
        // The speed lines are switched on through a DelayedFrameAction rather than directly in
        // this frame.
        new DelayedFrameAction(m_players[index].c_speedLines.TurnOn()).Execute();
      }
      private void CleanZonesCutscene(){
      }

      #endregion
      #region prepare
      /// <summary>
      /// Paired by order with the two AddKeyFrame calls at the end of PrepareCatchCutscene:
      /// HidePlatforms at 3.2 s, Finish at 4.4 s.
      /// </summary>
      private enum CutsceneCatchKeyFrame{ HidePlatforms, Finish}
      private void PrepareCatchCutscene(){
        camera.fieldOfView = 30;
        cameraManager.SetCameraPosition(m_world.transform.position + Vector3.back*14);
        float x = 1.1f;
        // -- Platform setups --
        for(int i = 0 ; i < 3 ; ++i){
          Platform platform = InstancePoolManager<Platform>.Get().GetInstance();
          platform.transform.localScale = new Vector3(x,platform.transform.localScale.y,platform.transform.localScale.z);
          platform.Init(Vector3.right);
          platform.GetComponent<Rigidbody>().isKinematic = true;
          platform.transform.parent = m_backgroundPlane.transform;
          platform.twoSidedMesh.SetFrontTransparent();
          platform.twoSidedMesh.SetRearTransparent();
          m_platforms.Add(platform);
        }
        m_platforms[0].transform.position = new Vector3(2.17f,-2.47f,-0.0313f + 0.0f) + m_world.transform.position;
        m_platforms[1].transform.position = new Vector3(-0.9f,-1.1f,-0.03125f + 0.0f) + m_world.transform.position;
        m_platforms[2].transform.position = new Vector3(2.76f,0.36f,-0.03125f + 0.0f) + m_world.transform.position;
        ActionParallelList paralList = new ActionParallelList();
        paralList.Add(m_platforms[0].RotateToColor(StyleManager.currentPalette.player2));
        paralList.Add(new DelayedAction(m_platforms[1].RotateToColor(StyleManager.currentPalette.player2,Axis.Y),0.2f));
        paralList.Add(new DelayedAction(m_platforms[2].RotateToColor(StyleManager.currentPalette.player2,Axis.Y),0.4f));
        paralList.Execute();
        // -- Player setup --
        PlayerStats player = m_players[1];
        player.gameObject.SetActive(true);
        player.SetMode(PlayerStats.Mode.Player);
        player.c_attackCircle.GetComponent<Renderer>().enabled = true;
        player.transform.parent = m_world.transform;
        // Player 1 starts 2.2 left of and 1.2 below platform 0, is restarted, and is launched
        // upward at 5.4 with a small spin.
        player.transform.position = m_platforms[0].transform.position + new Vector3(-2.2f,-1.2f);
        player.c_attackCircle.cameraManager = null;
        player.Restart();
        new DelayedFrameAction(player.c_speedLines.TurnOn()).Execute();
        player.GetComponent<Rigidbody>().velocity = new Vector3(0,5.4f);
        player.GetComponent<Rigidbody>().angularVelocity = Vector3.forward*0.1f;
        // -- Pickup --
        Vector3 pickupPos = new Vector3(0.4f,1.8f,-0.03125f) + m_world.transform.position;
        m_pickUp.gameObject.SetActive(true);
        // JustOnce mode with min and max appear times both 0.9 gives a single pickup at a fixed
        // delay after it enters Sleep.
        m_pickUp.mode = PickUp.Mode.JustOnce;
        m_pickUp.nextPosition = pickupPos;
        m_pickUp.appearTimeMin = 0.9f;
        m_pickUp.appearTimeMax = 0.9f;
        m_pickUp.SetStatus(PickUp.Status.Sleep);
        // -- AI Script --
        PlayerAIInterface iPlayer = player.GetComponent<PlayerAIInterface>();
        // ActionList runs the four parallel groups one after another, moving right and then
        // jumping between the platforms. Each jump aims a fixed height above the y of the target
        // platform.
        ActionParallelList aList0 = new ActionParallelList();
        aList0.Add(new AIMoveAction(iPlayer,Vector2.right,1));
        ActionParallelList aList1 = new ActionParallelList();
        aList1.Add(new AIMoveAction(iPlayer,Vector2.left,0.56f));
        aList1.Add(new AIJumpAction(iPlayer,m_platforms[1].transform.position.y + 0.9f,true));
        ActionParallelList aList2 = new ActionParallelList();
        aList2.Add(new AIMoveAction(iPlayer,Vector2.right,0.9f));
        aList2.Add(new AIJumpAction(iPlayer,m_platforms[2].transform.position.y + 0.9f,true));
        ActionParallelList aList3 = new ActionParallelList();
        aList3.Add(new AIMoveAction(iPlayer,Vector2.left,0.5f));
        aList3.Add(new AIJumpAction(iPlayer,m_platforms[2].transform.position.y + 0.4f,true));
        // Within the last group, the 0.14 time multiplier starts at 0.43 s, the attack at 0.45 s
        // and FinishTimeMultiplierAction at 0.65 s, while the dash toward the pickup position
        // starts at once.
        aList3.Add(new DelayedAction(new MultiplyTimeAction(player,0.14f),0.43f));
        aList3.Add(new DelayedAction(new AIDashToTargetAction(iPlayer,pickupPos,true),0.00f));
        aList3.Add(new DelayedAction(new AIAttackAction(iPlayer),0.45f));
        aList3.Add(new DelayedAction(new FinishTimeMultiplierAction(player),0.65f));
        ActionList aList = new ActionList();
        aList.Add(aList0);
        aList.Add(aList1);
        aList.Add(aList2);
        aList.Add(aList3);
        aList.Execute();


        // -- Keyframe --
        AddKeyFrame(3.2f);
        AddKeyFrame(3.2f + 1.2f);
      }

      /// <summary>
      /// Same keyframe loop as the zones branch. HidePlatforms hides the platforms in reverse
      /// order, 2, 1, 0, 0.1 s apart.
      /// </summary>
      private ActionStatus StepCatchCutscene(){
        for(int i = 0 ; i < currentKeyFrames.Count ; ++i){
          CutsceneCatchKeyFrame kf = (CutsceneCatchKeyFrame)currentKeyFrames[i];
          switch(kf){
            case CutsceneCatchKeyFrame.HidePlatforms:
            ActionParallelList pList = new ActionParallelList();
            pList.Add(m_platforms[2].RotateToTransparent());
            pList.Add(new DelayedAction(m_platforms[1].RotateToTransparent(),0.1f));
            pList.Add(new DelayedAction(m_platforms[0].RotateToTransparent(),0.2f));
            pList.Execute();
            break;
            case CutsceneCatchKeyFrame.Finish:
              return ActionStatus.Stopped;
          }
        }
        return ActionStatus.Started;
      }
      private void CleanCatchCutscene(){

      }

      #endregion
      #region prepare
      /// <summary>
      /// Paired by order with the thirteen AddKeyFrame calls in PrepareRunnerCutscene. The nine
      /// bullet values come first, then the two hide steps, the collision switch and Finish.
      /// </summary>
      private enum CutsceneRunnerKeyFrame{ ShootBullet0,ShootBullet1,ShootBullet2,ShootBullet3,ShootBullet4,ShootBullet5,ShootBullet6,ShootBullet7,ShootBullet8,HidePlatform0,HidePlatform1, DesactivePlatformCollision1,Finish}
      private void PrepareRunnerCutscene(){
        camera.fieldOfView = 30;
        cameraManager.SetCameraPosition(m_world.transform.position + Vector3.back*9.3f);
        float x = 1.1f;
        // -- Platform setups --
        for(int i = 0 ; i < 2 ; ++i){
          Platform platform = InstancePoolManager<Platform>.Get().GetInstance();
          platform.transform.localScale = new Vector3(x,platform.transform.localScale.y,platform.transform.localScale.z);
          platform.Init(Vector3.up);
          platform.GetComponent<Rigidbody>().isKinematic = true;
          platform.transform.parent = m_backgroundPlane.transform;
          platform.twoSidedMesh.SetFrontTransparent();
          platform.twoSidedMesh.SetRearTransparent();
          m_platforms.Add(platform);
        }
        m_platforms[0].transform.position = new Vector3(-1.4f,-1.1f,-0.0313f + 0.0f) + m_world.transform.position;
        m_platforms[1].transform.position = new Vector3(1.7f,-0.2f,-0.03125f + 0.0f) + m_world.transform.position;
        m_platforms[0].RotateToColor(StyleManager.currentPalette.player2).Execute();
        m_platforms[1].RotateToColor(StyleManager.currentPalette.player2).Execute();
        // -- Player setup --
        PlayerStats player = m_players[3];
        player.gameObject.SetActive(true);
        player.SetMode(PlayerStats.Mode.Player);
        player.c_attackCircle.GetComponent<Renderer>().enabled = true;
        player.transform.parent = m_world.transform;
        player.transform.localPosition = new Vector3(-2.5f,2.7f,-0.0313f + 0.0f);
        player.c_attackCircle.cameraManager = null;
        new DelayedFrameAction(player.c_speedLines.TurnOn()).Execute();
        player.GetComponent<Rigidbody>().velocity = Vector3.right*2f;
        player.GetComponent<Rigidbody>().angularVelocity = Vector3.forward*0.5f;
        // -- AI Script --
        PlayerAIInterface iPlayer = player.GetComponent<PlayerAIInterface>();
        ActionParallelList aList1 = new ActionParallelList();
        aList1.Add(new AIJumpAction(iPlayer,m_platforms[1].transform.position.y + 0.5f,true));
        aList1.Add(new DelayedAction(new AIMoveAction(iPlayer,Vector2.right,0.6f),0.7f));
        aList1.Add(new DelayedAction(new MultiplyTimeAction(player,0.14f),1.26f));
        aList1.Add(new DelayedAction(new AIAttackAction(iPlayer),1.24f));
        aList1.Add(new DelayedAction(new FinishTimeMultiplierAction(player),1.41f));
        aList1.Execute();
        // -- Square --
        m_squareMark.gameObject.SetActive(true);
        // The square mark follows player 3. The spacing between bullet keyframes is the player's
        // own cooldownBullet.
        m_squareMark.SetTarget(m_players[3].transform);
        float squareTimeShoot = player.c_rangeAttack.cooldownBullet;
        // With cooldown c, bullets 0 to 3 fire at 0.87, 0.87+c, 0.87+2c and 0.87+3c; bullet 4
        // comes only 0.12 later, then bullets 5 to 8 follow c apart, ending at 0.99+7c.
        // HidePlatform0 follows at 1.69+7c, HidePlatform1 at 1.91+7c, collision off at 2.01+7c and
        // Finish at 2.91+7c.
        float t = 0;
        t += 0.87f; AddKeyFrame(t); // b0
        t += squareTimeShoot; AddKeyFrame(t); // b1
        t += squareTimeShoot; AddKeyFrame(t); // b2
        t += squareTimeShoot; AddKeyFrame(t); // b3
        t += 0.12f; AddKeyFrame(t); // b4
        t += squareTimeShoot; AddKeyFrame(t); // b5
        t += squareTimeShoot; AddKeyFrame(t); // b6
        t += squareTimeShoot; AddKeyFrame(t); // b7
        t += squareTimeShoot; AddKeyFrame(t); // b8
        // ending
        t += 0.7f;
        AddKeyFrame(t);
        t += 0.22f; AddKeyFrame(t); // p1
        t += 0.1f; AddKeyFrame(t);
        t += 0.9f; AddKeyFrame(t); // end
      }

      private ActionStatus StepRunnerCutscene(){
        for(int i = 0 ; i < currentKeyFrames.Count ; ++i){
          CutsceneRunnerKeyFrame kf = (CutsceneRunnerKeyFrame)currentKeyFrames[i];
          // Every bullet is initialised with m_players[1] as the first argument, although the
          // running actor is m_players[3].
          PlayerStats player = m_players[1];
          switch(kf){
            // shoot 1
            case CutsceneRunnerKeyFrame.ShootBullet0:
            case CutsceneRunnerKeyFrame.ShootBullet1:
            case CutsceneRunnerKeyFrame.ShootBullet2:
            case CutsceneRunnerKeyFrame.ShootBullet3:
            {
            // The first volley starts 4 units above platform 0 and aims 0.4 to the right of its
            // centre. Each bullet appears one unit along that direction from the start point.
            Vector3 pos = m_platforms[0].transform.position + Vector3.up*4;
            Vector3 dir = (m_platforms[0].transform.position + Vector3.right*0.4f) - pos;
            Bullet bullet = InstancePoolManager<Bullet>.Get().GetInstance();
            bullet.transform.position = pos + dir.normalized;
            bullet.Init(player,dir,pos);
            bullet.color = StyleManager.currentPalette.special;
            }
            break;
            // shoot 2
            case CutsceneRunnerKeyFrame.ShootBullet4:
            case CutsceneRunnerKeyFrame.ShootBullet5:
            case CutsceneRunnerKeyFrame.ShootBullet6:
            case CutsceneRunnerKeyFrame.ShootBullet7:
            case CutsceneRunnerKeyFrame.ShootBullet8:
            {
            // The second volley starts 4 units below platform 1 and aims one unit ahead of player
            // 3's current position, so each shot follows where the player is.
            Vector3 pos = m_platforms[1].transform.position + Vector3.down*4;
            Vector3 dir = (m_players[3].transform.position + Vector3.right*1f) - pos;
            Bullet bullet = InstancePoolManager<Bullet>.Get().GetInstance();
            bullet.transform.position = pos + dir.normalized;
            bullet.GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();
            bullet.Init(player,dir,pos);
            }
            break;

            case CutsceneRunnerKeyFrame.HidePlatform0:
            m_platforms[0].RotateToTransparent().Execute();
            break;

            case CutsceneRunnerKeyFrame.HidePlatform1:
            m_platforms[1].RotateToTransparent().Execute();
            break;
            case CutsceneRunnerKeyFrame.DesactivePlatformCollision1:
            m_platforms[1].GetComponent<Collider>().enabled = false;
            break;

            case CutsceneRunnerKeyFrame.Finish:
              return ActionStatus.Stopped;
          }
        }
        return ActionStatus.Started;
      }
      private void CleanRunnerCutscene(){
      }

      #endregion

      #region prepare
      /// <summary>
      /// Adds no keyframes. It builds one action that plays the palette swap, and
      /// StepPaletteCutscene reports that action's status.
      /// </summary>
      private void PreparePaletteCutscene(){
        camera.fieldOfView = 30;
        cameraManager.SetCameraPosition(m_world.transform.position + Vector3.back*9.3f);

        m_styleSwaper.paletteA = StyleManager.currentPalette;
        m_styleSwaper.paletteB = paletteToUnlock;
        m_styleSwaper.waitTime = 2.9f;
        m_styleSwaper.expandMode = StyleSwapperAction.ExpandMode.Circle;
        m_styleSwaper.swapMode = StyleSwapperAction.SwapMode.General;
        // Lets generate something extra, 4 players entering the screen
        ActionParallelList pListA = new ActionParallelList();
        pListA.Add(m_styleSwaper);
        ActionParallelList pListB = new ActionParallelList();
        float waitInc = 0.12f;
        float waitDelay = 0.0f;
        float playerScale = 0.8f;
        // Players are scaled to 0.8 and spaced 1.28 apart, at x -1.92, -0.64, 0.64 and 1.92 and y
        // -0.4. Each starts 5 units lower and rises in, with delays of 0, 0.12, 0.24 and 0.36 s.
        Vector3 sep = Vector3.right*playerScale*1.6f;
        Vector3 pos = new Vector3(-sep.x*1.5f,-0.4f,-0.001f);
        Vector3 dp = Vector3.down*5;
        for(int i = 0 ; i < 4 ; ++i){
          m_players[i].gameObject.SetActive(true);
          m_players[i].SetMode(PlayerStats.Mode.Icon);
          m_players[i].transform.parent = m_world.transform;
          m_players[i].Restart();
          m_players[i].transform.localScale = Vector3.one*playerScale;
          m_players[i].transform.localPosition = pos + dp;
          var p = new PositionInterpolation(m_players[i].transform,pos,0.7f,Ease.OutBackSuperLight);
          p.useLocalValues = true;
          p.useCurrentValueAsStart = true;
          pListA.Add(new DelayedAction(p,waitDelay));
          // The exit moves go to halfway below (2.5 units down) with delays of 0.8 times the entry
          // delay. They sit in pListB, which starts later as one delayed action.
          var pb = new PositionInterpolation(m_players[i].transform,pos + dp*0.5f,0.4f,Ease.InBackLight);
          pb.useLocalValues = true;
          pb.useCurrentValueAsStart = true;
          pListB.Add(new DelayedAction(pb,waitDelay*0.8f));
          waitDelay += waitInc;
          pos += sep;
        }
        // Circle drop
        m_circleColorSwap.gameObject.SetActive(true);
        m_circleColorSwap.color = paletteToUnlock.background;
        m_circleColorSwap.transform.localPosition = Vector3.down*1.5f;
        float expandTime = 1.6f;
        // After the loop waitDelay is 0.48, so the circle expands from 0.72 s for 1.6 s. pListB
        // starts at 0.72 + 1.44 = 2.16 s, near the end of the expansion.
        waitDelay += waitInc*2;
        lemon.Action circleExpand = m_circleColorSwap.Expand(0,12.5f,expandTime,1.6f,0f,Ease.InOutQuartic);
        pListA.Add(new DelayedAction(circleExpand,waitDelay));
        waitDelay += expandTime*0.9f;
        pListA.Add(new DelayedAction(pListB,waitDelay));
        // outRadius is set to 0 here because StepPaletteCutscene reads it on every step to size
        // the style swap.
        m_circleColorSwap.outRadius = 0;
        // wait
        ActionList aList = new ActionList();
        // The 0.2 s wait comes before pListA, so every delay above counts from 0.2 s into the
        // cutscene.
        aList.Add(new WaitAction(0.2f));
        aList.Add(pListA);
        action = aList;
      }

      /// <summary>
      /// Only places the camera; StepSpeedrunCutscene just reports action.status.
      /// </summary>
      private void PrepareSpeedrunCutscene(){
        camera.fieldOfView = 30;
        cameraManager.SetCameraPosition(m_world.transform.position + Vector3.back*9.3f);
      }

      private ActionStatus StepPaletteCutscene(){
        // The swap region follows the circle each step, with a radius of 0.7 times the circle's
        // current outer radius. When the circle reaches 12.5 the swap radius is 8.75.
        m_styleSwaper.centerPos = m_circleColorSwap.transform.position;
        m_styleSwaper.radius = m_circleColorSwap.outRadius*0.7f;
        return action.status;
      }
      private ActionStatus StepSpeedrunCutscene(){
        return action.status;
      }
      private void CleanPalette(){
      }
      private void CleanSpeedrun(){
      }
      #endregion
  }
}
