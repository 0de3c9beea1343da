/*
 * Builds and runs the platform layout of one scenario area. A layout is a list of PlatformSave
 * entries, either supplied through SetPlatformList or generated at random by
 * GenerateRandomPlatforms. GeneratePlatfoms turns that list into pooled Platform instances, sorts
 * them into vertical and horizontal lists, shapes their corners with short raycasts and fills four
 * per-direction colour animation lists. Those lists are then played through the wrapper actions,
 * which read m_nextColorDirection only when they start. The same platform lists answer
 * spawn-position queries, with recently returned points kept in a short list that Update ages out
 * over time. Init must run before any other member, because it creates the lists, the nodes and
 * the action lists that everything else uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{

	/// <summary>
	/// Unity component owned by a ScenarioArea. The ConfigurableJoints on every placed platform are
	/// connected to this object's own Rigidbody.
	/// </summary>
	public class ScenarioPlatforms : MonoBehaviour
	{
		private ScenarioArea m_owner;
		/// <summary>
		/// Live platforms of the current layout whose up vector points mostly along y. They are
		/// filled by GeneratePlatfoms and read by the position queries, ApplyPalette and
		/// SetPlatfomsBounciness.
		/// </summary>
		private List<Platform> m_platformListHorizontal;
		private List<Platform> m_platformListVertical;

		/// <summary>
		/// PreCreatePlatforms moves the current lists here so the previous layout stays in the
		/// scene while the next one is built. DestroyOldPlatforms later returns these platforms to
		/// the pool.
		/// </summary>
		private List<Platform> m_platformListHorizontalOld;
		private List<Platform> m_platformListVerticalOld;
		
		/// <summary>
		/// Runs m_rotateAllPlatformToColor behind a game-state condition built from
		/// Game.State.InGame.
		/// </summary>
		public IsGameStateConditinalAction m_rotatePlatformToColor;
		/// <summary>
		/// The per-direction arrays all have four slots, indexed by (int)lemon.Direction and filled
		/// in Init. The rotate and set wrappers each pair Game.State.InGame with the matching list
		/// below.
		/// </summary>
		public IsGameStateConditinalAction[] m_rotatePlatformToColorDirection;
		public IsGameStateConditinalAction[] m_setPlatformToColorDirection;

		/// <summary>
		/// GeneratePlatfoms and DemoHack add nothing to this list. Its StopAction still leads
		/// m_rotatePlatformToTransparent.
		/// </summary>
		public lemon.ActionParallelList m_rotateAllPlatformToColor;
		public lemon.ActionParallelList[] m_rotateAllPlatformToColorDirection;
		public lemon.ActionParallelList[] m_setAllPlatformToColorDirection;

		/// <summary>
		/// Begins with StopActions for every colour list, followed by one RotateToTransparentAction
		/// per platform of the current layout. ClearAnimations rebuilds it in that same order.
		/// </summary>
		private lemon.ActionParallelList m_rotatePlatformToTransparent;

		private ChanteToNextColorAction m_changeColorAction;
		private ChanteToNextColorInmediateAction m_changeColorInmediateAction;
		private lemon.Action m_spawnAction;

		/// <summary>
		/// Platform indexes to skip in GetPositionOverPlatform. Update dequeues one entry per aging
		/// period.
		/// </summary>
		private Queue<int> m_lastPlatformIndexes;
		/// <summary>
		/// Up to five recently returned spawn points. New points must keep a minimum distance from
		/// each of them, and Update drops the oldest one every m_platformIndexAging seconds.
		/// </summary>
		private List<Vector3> m_lastPositionsReturned;
		private float m_platformIndexAging = 1f;
		private float m_platformIndexAgingTimer;
		
		/// <summary>
		/// The layout in use. When it is null or empty, GeneratePlatfoms fills it at random, so
		/// later calls reuse that same layout until SetPlatformList replaces it.
		/// </summary>
		private PlatformSave[] m_platformList;
		private Vector3[] m_playersSpawnPositions;
		
		/// <summary>
		/// Total shrink of the generation area. Half is taken from each side, and 0.3 times this
		/// value is the inner margin for the scenario bounds checks.
		/// </summary>
		public float boundariesMargin = 0.9f;
		/// <summary>
		/// Mirrors the generated layout across x = 0. symmetricalOnX below mirrors it across y = 0.
		/// </summary>
		public bool symmetricalOnY;
		public bool symmetricalOnX;
		public float density;

		private lemon.Direction m_initialDirection;
		private lemon.Direction m_nextColorDirection;
		private int m_initialSide;
		/// <summary>
		/// One-shot flag. CreatePlatforms clears it and keeps the existing platforms, and while it
		/// is set DestroyOldPlatforms returns nothing to the pool.
		/// </summary>
		public bool reusePlatforms;
		/// <summary>
		/// Length of the corner-probing rays in the Shape*Corners methods.
		/// </summary>
		private float uncornerizeDistance = 0.1f;

		/// <summary>
		/// Parent of the current layout. PreCreatePlatforms swaps it with m_oldplatforsmNode, so
		/// the two objects take turns holding the current and the previous layout.
		/// </summary>
		private GameObject m_platformsNode;
		private GameObject m_oldplatforsmNode;
		public GameObject platformsNode { get { return m_platformsNode; } }
		public GameObject oldPlatformsNode { get { return m_oldplatforsmNode; } }

		/// <summary>
		/// Set by PreCreatePlatforms so that the next CreatePlatforms call keeps the precreated
		/// layout instead of building a new one. OnGameFinished clears it.
		/// </summary>
		private bool m_platformsPreCreated;

		/// <summary>
		/// Bit masks rather than layer indexes, shifted once here so they can be OR-ed together for
		/// Physics.Raycast.
		/// </summary>
		private int m_wallLayer;
		private int m_platformLayer;

		/// <summary>
		/// Creates every container and action used later. Calling Init again replaces them, along
		/// with the nodes.
		/// </summary>
		public void Init( ScenarioArea scenario )
		{
			m_owner = scenario;
			m_wallLayer = 1 << LayerMask.NameToLayer( "WallLayer" );
			m_platformLayer = 1 << LayerMask.NameToLayer( "PlatformLayer" );

			m_lastPlatformIndexes = new Queue<int>();
			m_lastPositionsReturned = new List<Vector3>();
			m_platformIndexAgingTimer = m_platformIndexAging;

			m_platformsNode = new GameObject( "platformsNode" );
			m_oldplatforsmNode = new GameObject( "oldplatforsmNode" );

			m_platformListVertical = new List<Platform>();
			m_platformListHorizontal = new List<Platform>();

			// A null old list means there is no previous layout, and DestroyOldPlatforms skips it.
			m_platformListVerticalOld = null;
			m_platformListHorizontalOld = null;

			m_rotateAllPlatformToColor = new lemon.ActionParallelList();
			m_rotatePlatformToColor = new IsGameStateConditinalAction( Game.State.InGame, m_rotateAllPlatformToColor );

			m_rotateAllPlatformToColorDirection = new lemon.ActionParallelList[4];
			m_setAllPlatformToColorDirection = new lemon.ActionParallelList[4];
			m_rotatePlatformToColorDirection = new IsGameStateConditinalAction[4];
			m_setPlatformToColorDirection = new IsGameStateConditinalAction[4];

			// Deactivation first stops the full-colour list and, in the loop, each per-direction
			// rotation, so that no colour rotation keeps running while platforms fade.
			m_rotatePlatformToTransparent = new lemon.ActionParallelList();
			m_rotatePlatformToTransparent.Add( new lemon.StopAction( m_rotateAllPlatformToColor ) );

			for ( int i = 0; i < 4; ++i )
			{
				m_rotateAllPlatformToColorDirection[i] = new lemon.ActionParallelList();
				m_setAllPlatformToColorDirection[i] = new lemon.ActionParallelList();

				m_rotatePlatformToColorDirection[i] = new IsGameStateConditinalAction( Game.State.InGame, m_rotateAllPlatformToColorDirection[i] );
				m_setPlatformToColorDirection[i] = new IsGameStateConditinalAction( Game.State.InGame, m_setAllPlatformToColorDirection[i] );

				m_rotatePlatformToTransparent.Add( new lemon.StopAction( m_rotateAllPlatformToColorDirection[i] ) );
			}
			
			// The change-colour wrappers need this instance because they look up the direction and
			// the action lists when they start.
			m_changeColorAction = new ChanteToNextColorAction( this );
		   m_changeColorInmediateAction = new ChanteToNextColorInmediateAction( this );
		   // The spawn action is built from both the immediate and the animated change-colour
		   // actions. QuickStartConditionalAction decides which of them runs.
		   m_spawnAction = new QuickStartConditionalAction( m_changeColorInmediateAction, ChangeColorAction() );
		   m_spawnAction.name = "spawn platforms";
		}

		/// <summary>
		/// Parents both nodes under the owning scenario, then returns any previous layout to the
		/// pool. It needs Init to have run first.
		/// </summary>
		public void InitialSetup()
		{
			m_platformsNode.transform.parent = m_owner.transform;
			m_oldplatforsmNode.transform.parent = m_owner.transform;
			DestroyOldPlatforms();
		}

		public lemon.Action SpawnAnimation()
		{
			return m_spawnAction;
		}

		public lemon.Action ShowInmediate()
		{
			return m_changeColorInmediateAction;
		}

		/// <summary>
		/// Uses the serialized density. CreatePlatforms may keep the current layout instead
		/// (precreated or reusePlatforms).
		/// </summary>
		public void SetupPlatforms( int initialSide )
		{		   
			CreatePlatforms( initialSide, density, true );
		}

		/// <summary>
		/// Also restarts the aging timer, so the next removal comes a full period after the clear.
		/// </summary>
		public void ClearLastPositionsList()
		{
			m_lastPositionsReturned.Clear();
			m_platformIndexAgingTimer = m_platformIndexAging;
		}

		/// <summary>
		/// The null check covers frames before Init. With the default period of 1 second and five
		/// stored points, the list is empty about five seconds after the last query, so those spots
		/// can be used again.
		/// </summary>
		private void Update()
		{
			if ( m_lastPlatformIndexes == null )
				return;

			m_platformIndexAgingTimer -= Time.deltaTime;
			if ( m_platformIndexAgingTimer < 0 )
			{
				m_platformIndexAgingTimer = m_platformIndexAging;
				if ( m_lastPlatformIndexes.Count > 0 )
				   m_lastPlatformIndexes.Dequeue();
				if ( m_lastPositionsReturned.Count > 0 )
					m_lastPositionsReturned.RemoveAt( 0 );
			}
		}

		public void OnGameFinished()
		{
			// The next SetupPlatforms will build a fresh layout instead of keeping one made in
			// advance.
			m_platformsPreCreated = false;
		}

		/// <summary>
		/// Reuses the side and density stored by the last GeneratePlatfoms call.
		/// </summary>
		public void PreCreatePlatforms( bool rotateAnimation )
		{
			PreCreatePlatforms( m_initialSide, density, rotateAnimation );
		}

		public void SetPlatformList( PlatformSave[] platformList )
		{
			m_platformList = platformList;
		}

		public PlatformSave[] GetPlatformList()
		{
			return m_platformList;
		}

		public void SetPlayersSpawnPositions( Vector3[] playersSpawnPositions )
		{
			m_playersSpawnPositions = playersSpawnPositions;
		}

		/// <summary>
		/// Builds the next layout while the current one stays visible. The current lists become the
		/// old lists, and the nodes swap roles, so new platforms go under the node that held the
		/// previous generation. The old platforms stay until DestroyOldPlatforms runs from
		/// InitialSetup.
		/// </summary>
		public void PreCreatePlatforms( int initialSide, float density, bool rotateAnimation )
		{
			// Runs before the swap because the colour and transparency lists still reference the
			// current platforms. Without it they would keep animating platforms that are about to
			// become old.
			ClearAnimations();

			m_platformListVerticalOld = m_platformListVertical;
			m_platformListHorizontalOld = m_platformListHorizontal;
			m_platformListVertical = new List<Platform>();
			m_platformListHorizontal = new List<Platform>();

			GameObject platformOldNode = m_oldplatforsmNode;
			m_oldplatforsmNode = m_platformsNode;
			m_platformsNode = platformOldNode;

			GeneratePlatfoms( ref m_platformListVertical, ref m_platformListHorizontal, initialSide, density, rotateAnimation );
			m_platformsPreCreated = true;
		}

		/// <summary>
		/// Three outcomes: keep a precreated layout, consume reusePlatforms and keep the current
		/// one, or pool the current platforms and generate again.
		/// </summary>
		private void CreatePlatforms( int initialSide, float density, bool rotateAnimation )
		{
			if ( m_platformsPreCreated )
				return;

			if ( reusePlatforms )
			{
				reusePlatforms = false;
				return;
			}

			DestroyPlatforms();
			GeneratePlatfoms( ref m_platformListVertical, ref m_platformListHorizontal, initialSide, density, rotateAnimation );
			m_platformsPreCreated = false;
		}

		/// <summary>
		/// Fills the lists passed by reference with pooled platforms placed from m_platformList and
		/// adds each platform's actions to the animation lists. Those lists are not cleared here,
		/// so callers run ClearAnimations first (directly or through DestroyPlatforms).
		/// </summary>
		private void GeneratePlatfoms( ref List<Platform> verticals, ref List<Platform> horizontals, int initialSide, float density, bool rotateAnimation )
		{
			// Stored back into fields so that PreCreatePlatforms(bool) can later rebuild with the
			// same values.
			this.density = density;
			m_initialSide = initialSide;

			verticals.Clear();
			horizontals.Clear();

			float minPlatformSeparation = 0.02f;

			Vector3 scenarioSize = new Vector3( m_owner.GetWidth(), m_owner.GetHeight(), 0 );
			Vector3 cornerPosition = m_owner.GetCornerPos( lemon.Vertical.Top, lemon.Horizontal.Left );
			// The next colour change uses the initial side's direction until SetNextDirection
			// changes it.
			m_initialDirection = m_owner.c_scenarioBehaviour.GetDirectionBySide( initialSide );
			m_nextColorDirection = m_initialDirection;

			if ( m_platformList == null || m_platformList.Length == 0 )
			{
				// The random square size depends on scenario width. For width 10 it is drawn from
				// [3, 4): 3 is clamped into [1.5, 3] and 6 is clamped to 4. For width 4 the range
				// is [1.5, 2.4).
				float randomMinWidth = Mathf.Clamp( m_owner.GetWidth() * 0.3f, 1.5f, 3 );
				float randomMaxWidth = Mathf.Clamp( m_owner.GetWidth() * 0.6f, 2, 4 );
				float randomWidth = Random.Range( randomMinWidth, randomMaxWidth );
				m_platformList = GenerateRandomPlatforms( density, scenarioSize, cornerPosition, boundariesMargin, randomWidth, symmetricalOnX, symmetricalOnY );
			}

	  

			for ( int i = 0; i < m_platformList.Length; ++i )
			{
				// Every platform is pushed 0.02 along +z, on top of the z already stored in the
				// layout.
				Vector3 platformPosition = m_platformList[i].position + Vector3.forward * minPlatformSeparation;
				Platform platform = GetPlatformInstance( m_platformList[i].length * 0.5f );
				platform.transform.parent = m_platformsNode.transform;
				platform.transform.localPosition = platformPosition;
				platform.transform.localRotation = Quaternion.identity;
				// The x scale is half the saved length, so a length of 2 gives a scale.x of 1.
				platform.transform.localScale = new Vector3( m_platformList[i].length * 0.5f, platform.transform.localScale.y, platform.transform.localScale.z );

				// A platform counts as vertical when its up vector leans more along x than y. For
				// example, Vector3.right, which GenerateRandomPlatforms uses for vertical
				// platforms.
				bool inVertical = Mathf.Abs( m_platformList[i].upVector.y ) < Mathf.Abs( m_platformList[i].upVector.x );

				platform.Init( m_platformList[i].upVector );

				ConfigurableJoint[] joints = platform.GetComponents<ConfigurableJoint>();
				for ( int j = 0; j<joints.Length; ++j )
				{
					joints[j].connectedBody = GetComponent<Rigidbody>();
				}

				if ( inVertical )
					verticals.Add( platform );
				else
					horizontals.Add( platform );

				platform.Pin();

				m_rotatePlatformToTransparent.Add( platform.RotateToTransparentAction() );

				// With animation, the front starts transparent so a later rotation reveals the
				// colour. Without it, the front takes the colour of the player at North at once
				// and the rear renderer is hidden.
				if ( rotateAnimation )
				   platform.twoSidedMesh.SetFrontTransparent();
				else
				{
					int northPlayerID = PlayerManager.GetPlayerByDirection( lemon.Direction.North );
					northPlayerID += m_owner.colorOffset;
					// The colour index is the player id plus the scenario's colorOffset, wrapped
					// to 0..3. For example, player 3 with offset 1 gives index 0.
					northPlayerID %= 4;
					Color playerColor = StyleManager.currentPalette.players[northPlayerID];
					platform.twoSidedMesh.SetFrontColor( playerColor );
					platform.twoSidedMesh.GetRearRenderer().enabled = false;
				}

				// One rotation and one instant set action per direction, with j cast to
				// lemon.Direction. Each colour list therefore ends up holding every platform of
				// the layout.
				for ( int j = 0; j < 4; ++j )
				{
					float speedFactor = 0.1f;
					TwoSidedMeshControl.RotateDirection direction = TwoSidedMeshControl.RotateDirection.HorizontalUp;

					int playerID = PlayerManager.GetPlayerByDirection( (lemon.Direction)j );
					playerID += m_owner.colorOffset;
					playerID %= 4;
					Color playerColor = StyleManager.currentPalette.players[playerID];
					switch ( (lemon.Direction)j )
					{
						case lemon.Direction.North:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalLeft : TwoSidedMeshControl.RotateDirection.HorizontalUp;
							// Maps world y in [-h/2, h/2] to [0, 1], which treats the scenario as
							// centred on the world origin. With h = 10 and y = 2.5, North gets
							// 0.75 and South gets 0.25.
							speedFactor = ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.South:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalRight : TwoSidedMeshControl.RotateDirection.HorizontalDown;
							speedFactor = 1 - ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.West:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalUp : TwoSidedMeshControl.RotateDirection.VerticalLeft;
							speedFactor = ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
						case lemon.Direction.East:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalDown : TwoSidedMeshControl.RotateDirection.VerticalRight;
							speedFactor = 1 - ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
					}

					// speedFactor drives both the delay and the duration. At 0.75 the delay is
					// InQuad(0.825) and the duration is 1.4 + 2 * InCubic(0.25), so the duration
					// is never below 1.4 plus twice the eased value.
					float delay = lemon.Easings.InQuad( 1.1f * speedFactor );
					float time = lemon.Easings.InCubic( 1 - speedFactor );
					time = 1.4f + 2 * time;
					lemon.Action rotationAction = platform.RotateToColorAction( playerColor, time, lemon.Ease.OutCubic, direction );
					rotationAction.SetDelay( delay );

					m_rotateAllPlatformToColorDirection[j].Add( rotationAction );

					m_setAllPlatformToColorDirection[j].Add( platform.twoSidedMesh.GenerateSetFrontColorAction( playerColor ) );
				}
			}

			// Corners are shaped only after the whole layout is placed, so the rays can reach
			// neighbours that were added later in the loop.
			ShapeHorizontalCorners( horizontals );
			ShapeVerticalCorners( verticals );
		}

		/// <summary>
		/// For each horizontal platform, each corner casts a 0.1-long ray against walls and
		/// platforms, in two directions tried in turn: up then left, up then right, left then down,
		/// and right then down. A hit keeps that corner straight, and a miss makes ShapeCorners
		/// shape it. Corner points are offset by half of the local scale on each axis.
		/// </summary>
		private void ShapeHorizontalCorners( List<Platform> platforms )
		{
			Vector3 up = Vector3.up;
			Vector3 down = Vector3.down;
			Vector3 left = Vector3.left;
			Vector3 right = Vector3.right;

			RaycastHit hit;
			int doorLayers = ( m_wallLayer | m_platformLayer );

			for ( int i = 0; i < platforms.Count; ++i )
			{
				Platform platform = platforms[i];
				// The half extents come from localScale, which for x is already half the saved
				// length.
				float halfWidth = platform.transform.localScale.x * 0.5f;
				float halfHeight = platform.transform.localScale.y * 0.5f;
				Vector3 leftUpCorner = platform.transform.position + new Vector3( -halfWidth, halfHeight );
				Vector3 rightUpCorner = platform.transform.position + new Vector3( halfWidth, halfHeight );
				Vector3 leftDownCorner = platform.transform.position + new Vector3( -halfWidth, -halfHeight );
				Vector3 rightDownCorner = platform.transform.position + new Vector3( halfWidth, -halfHeight );

				bool straightLeftUpCorner = Physics.Raycast( leftUpCorner, up, out hit, uncornerizeDistance, doorLayers );
				if ( !straightLeftUpCorner )
					straightLeftUpCorner = Physics.Raycast( leftUpCorner, left, out hit, uncornerizeDistance, doorLayers );

				bool straightRightUpCorner = Physics.Raycast( rightUpCorner, up, out hit, uncornerizeDistance, doorLayers );
				if ( !straightRightUpCorner )
					straightRightUpCorner = Physics.Raycast( rightUpCorner, right, out hit, uncornerizeDistance, doorLayers );

				bool straightLeftDownCorner = Physics.Raycast( leftDownCorner, left, out hit, uncornerizeDistance, doorLayers );
				if ( !straightLeftDownCorner )
					straightLeftDownCorner = Physics.Raycast( leftDownCorner, down, out hit, uncornerizeDistance, doorLayers );

				bool straightRightDownCorner = Physics.Raycast( rightDownCorner, right, out hit, uncornerizeDistance, doorLayers );
				if ( !straightRightDownCorner )
					straightRightDownCorner = Physics.Raycast( rightDownCorner, down, out hit, uncornerizeDistance, doorLayers );

				platform.ShapeCorners( !straightLeftUpCorner, !straightRightUpCorner, !straightLeftDownCorner, !straightRightDownCorner );
			}
		}

		/// <summary>
		/// Mirrors ShapeHorizontalCorners with the scale axes swapped for the half extents. Each
		/// vertical platform ends with ShapeCorners(true, true, true, true).
		/// </summary>
		private void ShapeVerticalCorners( List<Platform> platforms )
		{
			Vector3 up = Vector3.up;
			Vector3 down = Vector3.down;
			Vector3 left = Vector3.left;
			Vector3 right = Vector3.right;

			RaycastHit hit;
			int doorLayers = ( m_wallLayer | m_platformLayer );

			for ( int i = 0; i < platforms.Count; ++i )
			{
				Platform platform = platforms[i];
				float halfWidth = platform.transform.localScale.y * 0.5f;
				float halfHeight = platform.transform.localScale.x * 0.5f;
				Vector3 leftUpCorner = platform.transform.position + new Vector3( -halfWidth, halfHeight );
				Vector3 rightUpCorner = platform.transform.position + new Vector3( halfWidth, halfHeight );
				Vector3 leftDownCorner = platform.transform.position + new Vector3( -halfWidth, -halfHeight );
				Vector3 rightDownCorner = platform.transform.position + new Vector3( halfWidth, -halfHeight );

				// These two probes are nudged 0.01 off-axis: left tilted slightly down, and up
				// tilted slightly right.
				bool straightLeftUpCorner = Physics.Raycast( leftUpCorner, left + down * 0.01f, out hit, uncornerizeDistance, doorLayers );
				if ( !straightLeftUpCorner )
					straightLeftUpCorner = Physics.Raycast( leftUpCorner, up + right * 0.01f, out hit, uncornerizeDistance, doorLayers );

				bool straightRightUpCorner = Physics.Raycast( rightUpCorner, right, out hit, uncornerizeDistance, doorLayers );
				if ( !straightRightUpCorner )
					straightRightUpCorner = Physics.Raycast( rightUpCorner, up, out hit, uncornerizeDistance, doorLayers );

				bool straightLeftDownCorner = Physics.Raycast( leftDownCorner, left, out hit, uncornerizeDistance, doorLayers );
				if ( !straightLeftDownCorner )
					straightLeftDownCorner = Physics.Raycast( leftDownCorner, down, out hit, uncornerizeDistance, doorLayers );

				bool straightRightDownCorner = Physics.Raycast( rightDownCorner, right, out hit, uncornerizeDistance, doorLayers );
				if ( !straightRightDownCorner )
					straightRightDownCorner = Physics.Raycast( rightDownCorner, down, out hit, uncornerizeDistance, doorLayers );


				platform.ShapeCorners( true, true, true, true );
			}
		}

		/// <summary>
		/// Running it stops the colour animations and fades every platform of the current layout.
		/// ClearAnimations rebuilds its contents with each new layout.
		/// </summary>
		public lemon.Action DeactivateAction()
		{
			return m_rotatePlatformToTransparent;
		}

		/// <summary>
		/// The wrapper picks its direction list only when it starts, so SetNextDirection must be
		/// called before running it.
		/// </summary>
		public lemon.Action ChangeColorAction()
		{
			return m_changeColorAction;
		}

		public void SetNextDirection( lemon.Direction dir )
		{
			m_nextColorDirection = dir;
		}

		public void OnPaletteChange()
		{
			ApplyPalette( StyleManager.currentPalette );
		}

		/// <summary>
		/// In the SurvivalDemo distribution the per-direction lists are rebuilt first. During play
		/// and results, every front material gets the colour of the player facing the scenario's
		/// current direction. In any other state both faces become transparent.
		/// </summary>
		public void ApplyPalette( Palette palette )
		{
			if ( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo )
			{
				DemoHack();
			}

			if ( Game.Get().GetState() == Game.State.InGame || Game.Get().GetState() == Game.State.Results )
			{
				int playerID = PlayerManager.GetPlayerByDirection( m_owner.c_scenarioBehaviour.GetCurrentDirection() );
				playerID += m_owner.colorOffset;
				playerID %= 4;
				// This colour comes from the palette argument, while DemoHack reads
				// StyleManager.currentPalette.
				Color playerColor = palette.players[playerID];

				foreach( Platform p in m_platformListVertical)
				{
					p.twoSidedMesh.GetFrontRenderer().material.color = playerColor;
				}

				foreach ( Platform p in m_platformListHorizontal )
				{
					p.twoSidedMesh.GetFrontRenderer().material.color = playerColor;
				}
			}
			else
			{
				foreach ( Platform p in m_platformListVertical )
				{
					p.twoSidedMesh.SetFrontTransparent();
					p.twoSidedMesh.SetRearTransparent();
				}

				foreach ( Platform p in m_platformListHorizontal )
				{
					p.twoSidedMesh.SetFrontTransparent();
					p.twoSidedMesh.SetRearTransparent();
				}
			}
		}

		/// <summary>
		/// Empties all four per-direction lists and fills them again from the current lists. It
		/// uses the same speedFactor, delay and duration formulas as GeneratePlatfoms, so the
		/// stored colours follow StyleManager.currentPalette. Orientation comes from the list a
		/// platform is in rather than from its up vector, and m_rotatePlatformToTransparent is left
		/// unchanged.
		/// </summary>
		private void DemoHack()
		{
			for ( int j = 0; j < 4; ++j )
			{
				m_rotateAllPlatformToColorDirection[j].Clear();
				m_setAllPlatformToColorDirection[j].Clear();
			}

			Vector3 scenarioSize = new Vector3( m_owner.GetWidth(), m_owner.GetHeight(), 0 );
			for ( int i = 0; i < m_platformListVertical.Count; ++i )
			{
				Platform platform = m_platformListVertical[i];
				bool inVertical = true;

				for ( int j = 0; j < 4; ++j )
				{
					float speedFactor = 0.1f;
					TwoSidedMeshControl.RotateDirection direction = TwoSidedMeshControl.RotateDirection.HorizontalUp;

					int playerID = PlayerManager.GetPlayerByDirection( (lemon.Direction)j );
					playerID += m_owner.colorOffset;
					playerID %= 4;
					Color playerColor = StyleManager.currentPalette.players[playerID];
					switch ( (lemon.Direction)j )
					{
						case lemon.Direction.North:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalLeft : TwoSidedMeshControl.RotateDirection.HorizontalUp;
							speedFactor = ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.South:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalRight : TwoSidedMeshControl.RotateDirection.HorizontalDown;
							speedFactor = 1 - ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.West:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalUp : TwoSidedMeshControl.RotateDirection.VerticalLeft;
							speedFactor = ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
						case lemon.Direction.East:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalDown : TwoSidedMeshControl.RotateDirection.VerticalRight;
							speedFactor = 1 - ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
					}

					float delay = lemon.Easings.InQuad( 1.1f * speedFactor );
					float time = lemon.Easings.InCubic( 1 - speedFactor );
					time = 1.4f + 2 * time;
					lemon.Action rotationAction = platform.RotateToColorAction( playerColor, time, lemon.Ease.OutCubic, direction );
					rotationAction.SetDelay( delay );

					m_rotateAllPlatformToColorDirection[j].Add( rotationAction );

					m_setAllPlatformToColorDirection[j].Add( platform.twoSidedMesh.GenerateSetFrontColorAction( playerColor ) );
				}
			}

			for ( int i = 0; i < m_platformListHorizontal.Count; ++i )
			{
				Platform platform = m_platformListHorizontal[i];
				bool inVertical = false;

				for ( int j = 0; j < 4; ++j )
				{
					float speedFactor = 0.1f;
					TwoSidedMeshControl.RotateDirection direction = TwoSidedMeshControl.RotateDirection.HorizontalUp;

					int playerID = PlayerManager.GetPlayerByDirection( (lemon.Direction)j );
					playerID += m_owner.colorOffset;
					playerID %= 4;
					Color playerColor = StyleManager.currentPalette.players[playerID];
					switch ( (lemon.Direction)j )
					{
						case lemon.Direction.North:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalLeft : TwoSidedMeshControl.RotateDirection.HorizontalUp;
							speedFactor = ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.South:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.VerticalRight : TwoSidedMeshControl.RotateDirection.HorizontalDown;
							speedFactor = 1 - ( ( platform.transform.position.y + scenarioSize.y * 0.5f ) / scenarioSize.y );
							break;
						case lemon.Direction.West:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalUp : TwoSidedMeshControl.RotateDirection.VerticalLeft;
							speedFactor = ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
						case lemon.Direction.East:
							direction = inVertical ? TwoSidedMeshControl.RotateDirection.HorizontalDown : TwoSidedMeshControl.RotateDirection.VerticalRight;
							speedFactor = 1 - ( ( platform.transform.position.x + scenarioSize.x * 0.5f ) / scenarioSize.x );
							break;
					}

					float delay = lemon.Easings.InQuad( 1.1f * speedFactor );
					float time = lemon.Easings.InCubic( 1 - speedFactor );
					time = 1.4f + 2 * time;
					lemon.Action rotationAction = platform.RotateToColorAction( playerColor, time, lemon.Ease.OutCubic, direction );
					rotationAction.SetDelay( delay );

					m_rotateAllPlatformToColorDirection[j].Add( rotationAction );

					m_setAllPlatformToColorDirection[j].Add( platform.twoSidedMesh.GenerateSetFrontColorAction( playerColor ) );
				}
			}
		}

		/// <summary>
		/// Tries a player spawn point first. Otherwise it searches one point over each orientation
		/// list, keeps the one further along preferredDir, and falls back to GetSafePosition when
		/// both searches fail. Whatever is returned is recorded among the last five positions.
		/// </summary>
		public Vector3 GetPositionInLevel( float distance, Vector3 preferredDir )
		{
			Vector3 pos;

			if ( SearchSpawnPositions( out pos ) )
				return pos;

			// The scenario direction is looked up in the scene on every call.
			ScenarioBehaviour scenarioBehaviour = FindObjectOfType( typeof( ScenarioBehaviour ) ) as ScenarioBehaviour;
			lemon.Direction direction = scenarioBehaviour.GetCurrentDirection();

			List<Platform> vertAndHorPlatformOrder, otherVertAndHorPlatformOrder;
			// When the current direction is North or South, the primary search runs over
			// horizontal platforms and the secondary one over vertical platforms; otherwise the
			// roles swap.
			if ( direction == lemon.Direction.North || direction == lemon.Direction.South)
			{
				vertAndHorPlatformOrder = m_platformListHorizontal;
				otherVertAndHorPlatformOrder = m_platformListVertical;
			}
			else
			{
				vertAndHorPlatformOrder = m_platformListVertical;
				otherVertAndHorPlatformOrder = m_platformListHorizontal;
			}


			// The sign passed to GetPotentialPosOfPlatform is -1 for South or East on the primary
			// search, and -1 for South or West on the secondary one.
			int dir = 1;
			if ( direction == lemon.Direction.South || direction == lemon.Direction.East )
				dir = -1;

			Vector3 position1;
			bool searchRes1 = GetPositionOverPlatform( distance, vertAndHorPlatformOrder, preferredDir, out position1, dir, false ); // it returns vertical dir over horizontal platforms
			
			if ( direction == lemon.Direction.South || direction == lemon.Direction.West )
				dir = -1;
			else
				dir = 1;

			Vector3 position2;
			bool searchRes2 = GetPositionOverPlatform( distance, otherVertAndHorPlatformOrder, preferredDir, out position2, dir, true ); // it returns horizontal dir over vertical platforms

			// The second point wins when the first search failed, or when it lies further along
			// preferredDir. For example, with preferredDir (1,0), position1 (0,0) and position2
			// (2,0), the dot product of (-1,0) and (1,0) is -1, so position2 is taken.
			if ( ( !searchRes1 && searchRes2 ) || ( searchRes2 && Vector3.Dot( ( position1 - position2 ).normalized, preferredDir.normalized ) < 0 ) )
			{
				position1 = position2;
				searchRes1 = true;
			}

			if ( !searchRes1 )
			{
				position1 = GetSafePosition();
			}

			m_lastPositionsReturned.Add( position1 );
			// Only the five newest points are kept, so the distance check compares against at most
			// five entries.
			if ( m_lastPositionsReturned.Count > 5 )
				m_lastPositionsReturned.RemoveAt( 0 );

			return position1;
		}

		/// <summary>
		/// Same search as GetPositionInLevel, except that it skips the spawn-point shortcut and
		/// first drops every platform whose centre lies within zoneRadius of zoneOrigin. The
		/// indexes checked in GetPositionOverPlatform refer to these filtered lists.
		/// </summary>
		public Vector3 GetPositionInLevelAvoidingZone( float distance, Vector3 preferredDir, Vector3 zoneOrigin, float zoneRadius )
		{
			ScenarioBehaviour scenarioBehaviour = FindObjectOfType( typeof( ScenarioBehaviour ) ) as ScenarioBehaviour;
			lemon.Direction direction = scenarioBehaviour.GetCurrentDirection();

			List<Platform> vertAndHorPlatformOrder = new List<Platform>();
			List<Platform> otherVertAndHorPlatformOrder = new List<Platform>();


			for ( int i = 0; i < m_platformListHorizontal.Count; ++i )
			{
				Platform p = m_platformListHorizontal[i];
				if ( Vector3.Distance( p.transform.position, zoneOrigin ) > zoneRadius )
					vertAndHorPlatformOrder.Add( p );
			}

			for ( int i = 0; i < m_platformListVertical.Count; ++i )
			{
				Platform p = m_platformListVertical[i];
				if ( Vector3.Distance( p.transform.position, zoneOrigin ) > zoneRadius )
					otherVertAndHorPlatformOrder.Add( p );
			}

			// The filtered horizontal list is primary for North or South, matching the choice made
			// in GetPositionInLevel.
			if ( direction != lemon.Direction.North && direction != lemon.Direction.South )
			{
				List<Platform> tmp = vertAndHorPlatformOrder;
				vertAndHorPlatformOrder = otherVertAndHorPlatformOrder;
				otherVertAndHorPlatformOrder = tmp;
			}

			int dir = 1;
			if ( direction == lemon.Direction.South || direction == lemon.Direction.East )
				dir = -1;

			Vector3 position1;
			bool searchRes1 = GetPositionOverPlatform( distance, vertAndHorPlatformOrder, preferredDir, out position1, dir, false ); // it returns vertical dir over horizontal platforms

			if ( direction == lemon.Direction.South || direction == lemon.Direction.West )
				dir = -1;
			else
				dir = 1;

			Vector3 position2;
			bool searchRes2 = GetPositionOverPlatform( distance, otherVertAndHorPlatformOrder, preferredDir, out position2, dir, true ); // it returns horizontal dir over vertical platforms
			
			if ( ( !searchRes1 && searchRes2 ) || ( searchRes2 && Vector3.Dot( ( position1 - position2 ).normalized, preferredDir.normalized ) < 0 ) )
			{
				position1 = position2;
				searchRes1 = true;
			}

			if ( !searchRes1 )
			{
				position1 = GetSafePosition();
			}

			m_lastPositionsReturned.Add( position1 );
			if ( m_lastPositionsReturned.Count > 5 )
				m_lastPositionsReturned.RemoveAt( 0 );

			return position1;
		}

		/// <summary>
		/// Returns the first spawn point, in array order, that is clear of recent positions and of
		/// live players. That point is recorded straight away, so repeated calls move through the
		/// array. It returns false with Vector3.zero when the array is null or no point qualifies.
		/// </summary>
		private bool SearchSpawnPositions( out Vector3 foundPos )
		{
			foundPos = Vector3.zero;

			if ( m_playersSpawnPositions == null )
				return false;
			
			for ( int i = 0; i < m_playersSpawnPositions.Length; ++i )
			{
				Vector3 spawnPos = m_playersSpawnPositions[i];
				if ( IsSafeFromPreviousPositions( spawnPos )
					&& !IsPositionInsidePlayer( spawnPos ) )
				{
					m_lastPositionsReturned.Add( spawnPos );
					if ( m_lastPositionsReturned.Count > 5 )
						m_lastPositionsReturned.RemoveAt( 0 );
					foundPos = spawnPos;
					return true;
				}
			}

			return false;

		}

		/// <summary>
		/// Builds one candidate point per platform and discards those whose index is queued, that
		/// are near a live player, that are near a recent position, or that fall outside the
		/// scenario by the 0.3 * boundariesMargin margin. It returns false with bestPos at zero
		/// when nothing survives.
		/// </summary>
		private bool GetPositionOverPlatform( float distance, List<Platform> listToSearch, Vector3 preferredDir, out Vector3 bestPos, int dir, bool inVertical )
		{
			int bestIndex = -1;
			bestPos = Vector3.zero;
			List<int> goodPositions = new List<int>();
			for ( int i = 0; i < listToSearch.Count; ++i )
			{
				int platformIndex = i;
				Platform platform = listToSearch[platformIndex];
				
				Vector3 pos = GetPotentialPosOfPlatform( platform, distance, dir, inVertical );

				if ( m_lastPlatformIndexes.Contains( platformIndex ) || IsPositionInsidePlayer( pos ) || !IsSafeFromPreviousPositions( pos ) || !m_owner.IsInsideScenario( pos, boundariesMargin * 0.3f ) )
					continue;

				goodPositions.Add( platformIndex );
			}

			if ( goodPositions.Count > 0 )
			{
				// A preferred direction shorter than about 0.224 (squared length under 0.05)
				// counts as none, and a surviving candidate is picked at random.
				if ( preferredDir.sqrMagnitude < 0.05 )
				{
					int rndIndex = goodPositions[Random.Range( 0, goodPositions.Count )];
					Platform bestPlatform = listToSearch[rndIndex];
					Vector3 pos = GetPotentialPosOfPlatform( bestPlatform, distance, dir, inVertical );

					bestPos = pos;
					bestIndex = rndIndex;
				}
				else
				{
					for ( int i = 0; i < goodPositions.Count; ++i )
					{
						int indx = goodPositions[i];
						Platform platform = listToSearch[indx];
						Vector3 pos = GetPotentialPosOfPlatform( platform, distance, dir, inVertical );

						if ( bestIndex == -1 )
						{
							bestIndex = indx;
							bestPos = pos;
						}
						else
						{
							// This compares platform centres, not candidate points. A candidate
							// replaces the best when it lies further along preferredDir, so the
							// final choice is the furthest platform in that direction.
							if ( Vector3.Dot( ( listToSearch[bestIndex].transform.position - listToSearch[indx].transform.position ).normalized, preferredDir.normalized ) < 0 )
							{
								bestIndex = indx;
								bestPos = pos;
							}
						}
					}
				}
			}

			return bestIndex != -1;
 		}

		/// <summary>
		/// Takes an instance from the Platform pool. The caller sets its parent, transform and
		/// scale.
		/// </summary>
		private Platform GetPlatformInstance( float platformDesiredLength )
		{
			return InstancePoolManager<Platform>.Get().GetInstance();
		}

		public Vector3 GetSafePosition()
		{
			return GetSafePosition( 1, 1, 1, 1 );
		}

		/// <summary>
		/// Turns a wall distance into the side factor 1 - d / (width / 2) and uses it for all four
		/// sides. For a width of 10 and d = 1, the factor is 0.8.
		/// </summary>
		public Vector3 GetSafePosition( float distanceToWall )
		{
			distanceToWall = 1 - distanceToWall / ( m_owner.GetWidth() * 0.5f );
			return GetSafePosition( distanceToWall, distanceToWall, distanceToWall, distanceToWall );
		}

		/// <summary>
		/// Makes up to 50 random tries inside the scenario and rejects points near live players,
		/// near recent positions or inside a platform. After that it returns an unchecked random
		/// point without the side factors. It does not record the result itself.
		/// </summary>
		public Vector3 GetSafePosition( float rightFactor, float leftFactor, float topFactor, float downFactor )
		{

			for ( int i = 0; i < 50; ++i )
			{
				Vector3 pos = m_owner.GetRandomPositionInside( boundariesMargin * 0.3f, rightFactor, leftFactor, topFactor, downFactor );
				if ( !IsPositionInsidePlayer( pos ) && IsSafeFromPreviousPositions( pos ) && !IsPositionInsidePlatform( pos ) )
				{
					return pos;
				}
			}

			return m_owner.GetRandomPositionInside( boundariesMargin*0.3f );
		}

		/// <summary>
		/// Offsets from the platform centre (z set to 0) by distance along its up axis, or for
		/// vertical platforms along its right axis plus half its x scale. If the point lands below
		/// the centre, the offset is flipped. For a horizontal platform with up (0,1), dir -1 and
		/// distance 1, the point is first 1 below, then flipped to 1 above.
		/// </summary>
		private Vector3 GetPotentialPosOfPlatform( Platform platform, float distance, int dir, bool inVertical )
		{
			Vector3 position = Vector3.zero;

			if ( inVertical )
			{
				position = new Vector3( platform.transform.position.x, platform.transform.position.y, 0 ) + platform.transform.right * dir * ( distance + platform.transform.localScale.x * 0.5f );
				if ( position.y < platform.transform.position.y )
					position = new Vector3( platform.transform.position.x, platform.transform.position.y, 0 ) - platform.transform.right * dir * ( distance + platform.transform.localScale.x * 0.5f );
			}
			else
			{
				position = new Vector3( platform.transform.position.x, platform.transform.position.y, 0 ) + platform.transform.up * dir * ( distance );
				if ( position.y < platform.transform.position.y )
					position = new Vector3( platform.transform.position.x, platform.transform.position.y, 0 ) - platform.transform.up * dir * ( distance );
			}

			return position;
		}

		private bool IsSafeFromPreviousPositions( Vector3 pos )
		{
			// Squared thresholds: 0.16 (a 0.4 radius) in competitive modes and 0.01 (a 0.1 radius)
			// otherwise.
			float position_minSqrDistance = GameMode.current.isCompetitive ? Mathf.Pow( 0.4f, 2 ) : Mathf.Pow( 0.1f, 2 );
			for ( int i = 0; i < m_lastPositionsReturned.Count; ++i )
			{
				if ( ( pos - m_lastPositionsReturned[i] ).sqrMagnitude < position_minSqrDistance )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only living active players count. The radius is 0.45 in competitive modes and 0.3
		/// otherwise, compared as squares.
		/// </summary>
		private bool IsPositionInsidePlayer( Vector3 pos )
		{
			float minimDistanceToPlayerPositionSqr = Mathf.Pow( 0.45f, 2 );
			if ( !GameMode.current.isCompetitive )
				minimDistanceToPlayerPositionSqr = Mathf.Pow( 0.3f, 2 );

			List<PlayerStats> players = PlayerManager.main.activePlayers;
			for ( int i = 0; i < players.Count; i++ )
				if ( players[i].IsAlive() && Vector3.SqrMagnitude( players[i].transform.position - pos ) < minimDistanceToPlayerPositionSqr )
					return true;

			return false;
		}

		private bool IsPositionInsidePlatform( Vector3 pos )
		{
			for ( int i = 0; i < m_platformListHorizontal.Count; ++i )
			{
				Platform platform = m_platformListHorizontal[i];
				// In local space the platform fills the unit square, so the test |x| < 0.5 and |y|
				// < 0.5 scales with the platform's transform.
				Vector3 posInsidePlat = platform.transform.InverseTransformPoint( pos );
				if ( Mathf.Abs( posInsidePlat.x ) < 0.5f && Mathf.Abs( posInsidePlat.y ) < 0.5f )
					return true;
			}

			for ( int i = 0; i < m_platformListVertical.Count; ++i )
			{
				Platform platform = m_platformListVertical[i];
				Vector3 posInsidePlat = platform.transform.InverseTransformPoint( pos );
				if ( Mathf.Abs( posInsidePlat.x ) < 0.5f && Mathf.Abs( posInsidePlat.y ) < 0.5f )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a new list, horizontals first and then verticals, so changing it does not alter
		/// the internal lists.
		/// </summary>
		public List<Platform> GetPlatforms()
		{
			List<Platform> platforms = new List<Platform>();
			for ( int i = 0; i < m_platformListHorizontal.Count; ++i )
			{platforms.Add( m_platformListHorizontal[i] );}
			for ( int i = 0; i < m_platformListVertical.Count; ++i )
			{platforms.Add( m_platformListVertical[i] );}
			return platforms;
		}
		/// <summary>
		/// Applies one spring, damper and linear limit to every ConfigurableJoint, and one mass to
		/// every Rigidbody, across both current lists. Old-layout platforms are not touched. The
		/// limit structs are values, so each joint receives its own copy.
		/// </summary>
		public void SetPlatfomsBounciness( float linearLimit, float spring, float damper, float mass)
		{			
			 SoftJointLimit softLimits;
			softLimits = new SoftJointLimit();
			softLimits.limit = linearLimit;

			 SoftJointLimitSpring softLimitSpring;
			softLimitSpring = new SoftJointLimitSpring();
			softLimitSpring.spring = spring;
			softLimitSpring.damper = damper;
			
			foreach ( Platform platform in m_platformListVertical )
			{
				platform.GetComponent<Rigidbody>().mass = mass;
				ConfigurableJoint[] joints =	platform.GetComponents<ConfigurableJoint>();
				for ( int j = 0; j<joints.Length; ++j )
				{
					joints[j].linearLimitSpring = softLimitSpring;
					joints[j].linearLimit= softLimits;					
				}
			}
			foreach ( Platform platform in m_platformListHorizontal)
			{
				platform.GetComponent<Rigidbody>().mass = mass;
				ConfigurableJoint[] joints = platform.GetComponents<ConfigurableJoint>();
				for ( int j = 0; j<joints.Length; ++j )
				{
					joints[j].linearLimitSpring = softLimitSpring;
					joints[j].linearLimit = softLimits;
				}
			}

		}

			/// <summary>
			/// Splits the shrunk area into a grid of equal squares and visits each square once,
			/// sometimes merging it with its right or lower neighbour into a longer platform. It
			/// then mirrors the result when symmetry is requested. Worked case: a 12x8 area, margin
			/// 0.9, density 1 and squareSize 3 give 11.1x7.1; a draw of 3 becomes 3 / 1.5 = 2,
			/// which rounds the grid to 6x4, and the cell size becomes min(1.85, 1.775) = 1.775.
			/// </summary>
			public static PlatformSave[] GenerateRandomPlatforms( float density, Vector3 scenarioSize, Vector3 scenarioCorner, float boundariesMargin, float squareSize, bool symmetricalOnX, bool symmetricalOnY )
		{
			// A density of zero or below yields an empty layout. GeneratePlatfoms then places
			// nothing and regenerates on its next call, since the list is empty.
			if ( density <= 0.00000001f )
				return new PlatformSave[0];

			// < because platform made for the scenario is not the good width
			// the scenario bounds should be used really ....
			scenarioSize -= new Vector3( boundariesMargin, boundariesMargin, 0 );
			scenarioCorner += new Vector3( boundariesMargin * 0.5f, boundariesMargin * 0.5f, 0 );

			// the generation of platform ise done slightly ramdomly,
			// but squares are used as unit for plateforms spaning
			float platformWidth = Random.Range( squareSize, squareSize * 1.2f );

			// the density decide the number of square for the level
			// the '+ 0.5' affixe guarantee to never go under 0.5 of density
			// (thus having at least half of the number of square)
			platformWidth *= 1.0f / ( density + 0.5f );

			// estimation of the number of squares required for the scenario
			Vector2 scenarioSizeInSquares = (Vector2)( scenarioSize / platformWidth );

			// because I had troubble doing colision check well, the algorithm needed to be change
			// to be able to have a really correct density value.
			// the old version was allowing collision, so at the end the level would not be really
			// as dense as expected
			// not checking the collision is way better because of the assumption
			// --> 2 unit platform never overlaps
			// (this assumption is false if the collision detection is based on aabb, never true with obb)
			// thediscretisation is done again ...

			scenarioSizeInSquares = new Vector2( Mathf.Round( scenarioSizeInSquares.x ), Mathf.Round( scenarioSizeInSquares.y ) );
			// The smaller quotient is used so the grid of square cells fits both axes.
			platformWidth = Mathf.Min( scenarioSize.x / scenarioSizeInSquares.x, scenarioSize.y / scenarioSizeInSquares.y );

			// there there the symmetry is handle by removing one axe of the number of square available
			// then handled the generation will take care of the symmetry.
			// (because otherwise the '+ 0.5' affixe will allow  random number generation, anypair and impair ...)
			if ( symmetricalOnY )
				     scenarioSizeInSquares = new Vector2( Mathf.Ceil( scenarioSizeInSquares.x / 2 ), scenarioSizeInSquares.y );
			// For example, six columns become three with symmetricalOnY, and the mirroring at the
			// end restores the other half.
			if ( symmetricalOnX )
				scenarioSizeInSquares = new Vector2( scenarioSizeInSquares.x, Mathf.Ceil( scenarioSizeInSquares.y / 2 ) );


			// The creation of platform list
			List<PlatformSave> platformList = new List<PlatformSave>();

			// This array is to store the state of each part of the discretisation independently,
			// it is usefull to check neigbours independently from the coordinate system
			bool[] squaresUsed = new bool[Mathf.FloorToInt( scenarioSizeInSquares.x * scenarioSizeInSquares.y )];
			
			// initialisation of the array
			for ( int i = 0; i < squaresUsed.Length; ++i )
			{
				squaresUsed[i] = false;
			}

			// Aggregating multiple squares for some platforms
			for ( int squareIndexX = 0; squareIndexX < scenarioSizeInSquares.x; ++squareIndexX )
			{
				for ( int squareIndexY = 0; squareIndexY < scenarioSizeInSquares.y; ++squareIndexY )
				{
					// if already agregated, skip
					if ( squaresUsed[Mathf.FloorToInt( squareIndexX + squareIndexY * scenarioSizeInSquares.x )] )
						continue;
					
					squaresUsed[Mathf.FloorToInt( squareIndexX + squareIndexY * scenarioSizeInSquares.x )] = true;

					// this variable is to store the variance of the position of the plateform
					Vector2 platformVariancePos1 = new Vector2( -platformWidth * 0.2f, -platformWidth * 0.2f );
					Vector2 platformVariancePos2 = new Vector2( platformWidth * 0.2f, platformWidth * 0.2f );

					bool rotate = false;

					// arguably not respecting symetry to put the ranodmiezed with of platform pick
					bool inVertical = Random.value > 0.5f;
					
					// if square size is 2
					if ( Random.value < 0.1f / ( density + 0.2f ) )
					{
						
						if ( Random.value < 0.5f )
						{
							// if not on the last column
							if ( squareIndexX < scenarioSizeInSquares.x - 1 )
							{
								int toUseCurSqInd2 = Mathf.FloorToInt( squareIndexX + 1 + squareIndexY * scenarioSizeInSquares.x );
								if ( !squaresUsed[toUseCurSqInd2] )
								{
									// sqare size 2
									platformVariancePos2.x += platformWidth;

									// tag as used
									squaresUsed[toUseCurSqInd2] = true;
									
									// because the rotation of the plateform
									// vertival platform turns "vertical transforms" into muliple horizontal transform
									// and HTs into VTs
									if ( !inVertical )
										rotate = true;
								}
							}
						}
						else if ( squareIndexY < scenarioSizeInSquares.y - 1 )
						{
							int toUseCurSqInd2 = Mathf.FloorToInt( squareIndexX + ( squareIndexY + 1 ) * scenarioSizeInSquares.x );
							if ( !squaresUsed[toUseCurSqInd2] )
							{
								// sqare size 2
								platformVariancePos2.y += platformWidth;

								// tag as used
								squaresUsed[toUseCurSqInd2] = true;
								
								// because the rotation of the plateform
								// vertival platform turns "vertical transforms" into muliple horizontal transform
								if ( inVertical )
									rotate = true;
							}
						}
					}
					
					// create platform
					
					PlatformSave newPlatform = new PlatformSave();


					// calcul the positionning and randomness of the platform.
					// the randomness is necessary to avoid total regularity,
					// but it need to be applied in a tight fashion so the patterns
					// (P,QU) can join seemlessly
					Vector3 desiredPosition = scenarioCorner + new Vector3( 
						( squareIndexX + 0.5f ) * platformWidth,
						( squareIndexY + 0.5f ) * platformWidth,
						0.01f // slightly further away from the viewer (z > 0)
						) + new Vector3( 
						Random.Range( platformVariancePos1.x, platformVariancePos2.x ),
						Random.Range( platformVariancePos1.y, platformVariancePos2.y ),
						0 );
					
					newPlatform.position = desiredPosition;
					newPlatform.upVector = Vector3.up;
					
					if ( inVertical )
						newPlatform.upVector = Vector3.right;
					
					// the size of the platform vary of a bit too
					float minSize = 0.4f * squareSize;
					float maxSize = 0.5f * squareSize;
					if ( rotate )
						maxSize = 0.7f * squareSize;

					newPlatform.length = Random.Range( minSize, maxSize ) * 2;

					platformList.Add( newPlatform );
				}
			}
			
			// adjestment of symmetry if chosen
			if ( symmetricalOnY )
			{
				List<PlatformSave> newPlatformList = new List<PlatformSave>();
				for ( int i = 0; i < platformList.Count; ++i )
				{
					PlatformSave platform = platformList[i];
					if ( Mathf.Abs( platform.position.x ) < platformWidth * 0.5f )
						platform.position = new Vector3(0, platform.position.y, 0);
					else
					{
						PlatformSave reflectedPlatform = new PlatformSave();
						// Reflecting across the plane with normal Vector3.right negates only x, so
						// the copy keeps its y, z, up vector and length.
						reflectedPlatform.position = Vector3.Reflect( platform.position, Vector3.right );
						reflectedPlatform.upVector = platform.upVector;
						reflectedPlatform.length = platform.length;
						
						newPlatformList.Add( reflectedPlatform );
					}
				}
				platformList.AddRange( newPlatformList );
			}
			// Runs after the Y pass, so the copies made above are mirrored too. With both flags
			// set, the layout becomes four-way symmetric.
			if ( symmetricalOnX )
			{
				List<PlatformSave> newPlatformList = new List<PlatformSave>();
				for ( int i = 0; i < platformList.Count; ++i )
				{
					PlatformSave platform = platformList[i];
					if ( Mathf.Abs( platform.position.y ) < platformWidth * 0.5f )
						platform.position = new Vector3( platform.position.x, 0, 0 );
					else
					{
						PlatformSave reflectedPlatform = new PlatformSave();
						reflectedPlatform.position = Vector3.Reflect( platform.position, Vector3.up );
						reflectedPlatform.upVector = platform.upVector;
						reflectedPlatform.length = platform.length;
						newPlatformList.Add( reflectedPlatform );
					}
				}
				
				platformList.AddRange( newPlatformList );
			}

			return platformList.ToArray();
		}

		/// <summary>
		/// Stops and clears the animations before pooling, since those actions point at the
		/// platforms being returned.
		/// </summary>
		private void DestroyPlatforms()
		{
			ClearAnimations();
			for ( int i = 0; i < m_platformListVertical.Count; ++i )
			{
				InstancePoolManager<Platform>.Get().AddInstanceToPool( m_platformListVertical[i] );
			}

			m_platformListVertical.Clear();

			for ( int i = 0; i < m_platformListHorizontal.Count; ++i )
			{
				InstancePoolManager<Platform>.Get().AddInstanceToPool( m_platformListHorizontal[i] );
			}

			m_platformListHorizontal.Clear();
		}

		/// <summary>
		/// After pooling, the old lists stay allocated but empty, so a second call has nothing to
		/// return.
		/// </summary>
		private void DestroyOldPlatforms()
		{
			if ( reusePlatforms )
				return;

			if ( m_platformListVerticalOld != null )
			{
				for ( int i = 0; i < m_platformListVerticalOld.Count; ++i )
				{
					InstancePoolManager<Platform>.Get().AddInstanceToPool( m_platformListVerticalOld[i] );
				}

				m_platformListVerticalOld.Clear();
			}

			if ( m_platformListHorizontalOld != null )
			{
				for ( int i = 0; i < m_platformListHorizontalOld.Count; ++i )
				{
					InstancePoolManager<Platform>.Get().AddInstanceToPool( m_platformListHorizontalOld[i] );
				}

				m_platformListHorizontalOld.Clear();
			}
		}

		/// <summary>
		/// Stops and empties every animation list, then puts the StopActions back at the front of
		/// the transparency list, so it keeps the shape Init gave it.
		/// </summary>
		private void ClearAnimations()
		{
			m_rotateAllPlatformToColor.Stop();
			m_rotateAllPlatformToColor.Clear();

			m_rotatePlatformToTransparent.Stop();
			m_rotatePlatformToTransparent.Clear();
			m_rotatePlatformToTransparent.Add( new lemon.StopAction( m_rotateAllPlatformToColor ) );
			
			for ( int i = 0; i < 4; ++i )
			{
				m_rotateAllPlatformToColorDirection[i].Stop();
				m_rotateAllPlatformToColorDirection[i].Clear();

				m_setAllPlatformToColorDirection[i].Stop();
				m_setAllPlatformToColorDirection[i].Clear();

				m_rotatePlatformToTransparent.Add( new lemon.StopAction( m_rotateAllPlatformToColorDirection[i] ) );
			}
		}


		/// <summary>
		/// In the editor, draws in green the same shrunk rectangle that GenerateRandomPlatforms
		/// fills. It draws only once Init has set the owner.
		/// </summary>
		private void OnDrawGizmos()
		{
			if ( m_owner != null )
			{
				Vector3 scenarioSize = new Vector3( m_owner.GetWidth(), m_owner.GetHeight(), 0 );
				Vector3 cornerPosition = m_owner.GetCornerPos( lemon.Vertical.Top, lemon.Horizontal.Left );

				scenarioSize -= new Vector3( boundariesMargin, boundariesMargin, 0 );
				cornerPosition += new Vector3( boundariesMargin * 0.5f, boundariesMargin * 0.5f, 0 );

				Gizmos.color = Color.green;
				Gizmos.DrawWireCube( cornerPosition + scenarioSize*0.5f, scenarioSize );
				

			}
		}

		/// <summary>
		/// Chooses its inner action on each start from m_nextColorDirection, using the game-state
		/// conditional rotation wrapper for that direction.
		/// </summary>
		private class ChanteToNextColorAction : lemon.WrapAction
		{
			private ScenarioPlatforms m_scenarioPlatfroms;

			public ChanteToNextColorAction( ScenarioPlatforms scenarioPlatfroms )
			{
				m_scenarioPlatfroms = scenarioPlatfroms;
			}

			protected override void OnStart()
			{
				SetAction( m_scenarioPlatfroms.m_rotatePlatformToColorDirection[(int)m_scenarioPlatfroms.m_nextColorDirection] );
				base.OnStart();
			}

		}

		/// <summary>
		/// Instant counterpart: on each start it wraps the set-colour list for the current
		/// m_nextColorDirection directly, without the game-state wrapper.
		/// </summary>
		private class ChanteToNextColorInmediateAction : lemon.WrapAction
		{
			private ScenarioPlatforms m_scenarioPlatfroms;

			public ChanteToNextColorInmediateAction( ScenarioPlatforms scenarioPlatfroms )
			{
				m_scenarioPlatfroms = scenarioPlatfroms;
			}

			protected override void OnStart()
			{
				SetAction( m_scenarioPlatfroms.m_setAllPlatformToColorDirection[(int)m_scenarioPlatfroms.m_nextColorDirection] );
				base.OnStart();
			}

		}

		/// <summary>
		/// Rebuilds its children on every start: a wait of the full hide time plus one delayed
		/// 0.6-long hinge rotation for every Platform in the scene, not only this layout's. The
		/// delay is hideTime * (1 - normalised y), so higher platforms start first. With height 10
		/// and hideTime 2, y = 5 starts at once and y = -5 waits 2.
		/// </summary>
		public class RotatePlatformsAction : lemon.ActionParallelList
		{
			float m_totalHideTime;
			Vector3 m_rotationDirection;
			public RotatePlatformsAction(float hideTime, Vector3 rotationDirection)
			{
				m_totalHideTime = hideTime;
				m_rotationDirection = rotationDirection;
			}

			protected override void OnStart()
			{
				Clear();
				float height = Game.Get().GetScenarioArea().GetHeight();
				Add( new lemon.WaitAction( m_totalHideTime ) );

				Platform[] platforms = FindObjectsOfType( typeof( Platform ) ) as Platform[];
				for ( int i = 0; i<platforms.Length; ++i )
				{
					TwoSidedMeshControl twoMesh = platforms[i].twoSidedMesh;
					if ( twoMesh != null )
					{
						float speedFactor = m_totalHideTime * (1 - ( ( platforms[i].transform.position.y + height * 0.5f ) / height ) );
						// Copies the current front colour to the rear and swaps faces before
						// rotating, so the visible colour carries over through the turn.
						platforms[i].twoSidedMesh.SetRearColorNow( twoMesh.GetFrontColor() );
						platforms[i].twoSidedMesh.SwapActiveFace();

						lemon.RotationInterpolationHingeVector rotation = new lemon.RotationInterpolationHingeVector( platforms[i].twoSidedMesh.transform, m_rotationDirection, 0.6f, lemon.Ease.InSin );

						Add( new lemon.DelayedAction( rotation, speedFactor ) );

					}

				}
				base.OnStart();
			}

			/// <summary>
			/// When the list finishes, SetFinished is called on the twoSidedMesh of every Platform
			/// found in the scene.
			/// </summary>
			protected override void OnFinish()
			{

				Platform[] platforms = FindObjectsOfType( typeof( Platform ) ) as Platform[];
				for ( int i = 0; i < platforms.Length; ++i )
				{
					platforms[i].twoSidedMesh.SetFinished();
				}

				base.OnFinish();
			}
		}

	}
}
