/*
 * Builds a timed trailer as a queue of actions. The constructor prepares shared objects, switches
 * the game to co-op with the intro music layer, and then queues waits plus one sequence chosen by
 * the TestSettings initial state. The nested credits action registers its words through the static
 * text helpers. When it starts, it lays out rows of words, two icons and two name labels, and
 * schedules their reveals on one running timer inside a parallel list. Text objects live in a
 * static dictionary keyed by name, so the Trailer constructor has to run before any text is
 * created or looked up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lemon;
using Rewired;

namespace flatHeroes
{
	public partial class Trailer : ActionList {

		public static GameObject slowMoDummy = new GameObject();
		public static GameObject slowMoDummy2 = new GameObject();

		/// <summary>
		/// Shared by the static text helpers and the nested actions. Each Trailer constructor
		/// replaces it with an empty dictionary, so entries from an earlier Trailer are dropped.
		/// Before the first construction it is null, and CreateText or GetText would throw a
		/// NullReferenceException.
		/// </summary>
		private static Dictionary<string,TextObject> m_textObjects;

		public FlatHeroesTitle titleLogo;
		/// <summary>
		/// Static so nested actions can reach it as Trailer.gamePadIcon; each Trailer construction
		/// instantiates a new copy and overwrites this reference.
		/// </summary>
		public static GameObject gamePadIcon;
		public static int suddenBossDeaths = 0;

		public Trailer()
		{
			name = "trailer";

			// Instantiated from the gamepadIcon resource and parked at x = 100 with scale 3.3
			// until a sequence moves it.
			GameObject gamePadResource = Resources.Load("gamepadIcon", typeof(GameObject)) as GameObject;
			gamePadIcon = GameObject.Instantiate(gamePadResource);
			gamePadIcon.transform.localPosition = new Vector3(100,0.2f,0);
			gamePadIcon.transform.localScale = new Vector3(3.3f,3.3f,1f);

			// Must come before the branches below, because the ShowInitCreditsAction constructor
			// calls CreateText, which writes into this dictionary.
			m_textObjects = new Dictionary<string,TextObject>();
		
			// Mode and music are set for every initial state, including one that matches none of
			// the branches below, in which case no action is queued at all.
			Game.Get().SetMode(Game.Mode.Coop);
			MusicManager.Get ().Play ();
			MusicManager.Get ().ActivateSongLayerSolo (SongLayer.Type.Intro0);

			// Each branch tests the same setting against a different state and appends waits plus
			// one sequence. waitBeforeStart is already 9.5 here, because field initializers run
			// before the constructor body.
			if(TestSettings.Get().initialState == TestSettings.InitialState.Trailer)
			{
				// Its constructor creates and registers its word texts right away; their layout
				// and reveal happen later, in OnStart.
				ShowInitCreditsAction showInitCredits = new ShowInitCreditsAction();
				Add (new WaitAction(waitBeforeStart));
				Add (showInitCredits);

				Add (new WaitAction(0.4f));

				Add (new IntroduceHerosScreen());
				Add (new IntroduceEnemiesScreen());
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerVersus)
			{
				VersusModesIntro versusModesIntro = new VersusModesIntro();
				Add (new WaitAction(waitBeforeStart));
				Add (versusModesIntro);
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerMinimal)
			{
				Add (new WaitAction(waitBeforeStart));
				Add (new MinimalTrailer());
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerMinimalVersus)
			{
				Add (new WaitAction(waitBeforeStart));
				Add (new MinimalVersusTrailer());
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.NeatTrailer)
			{
				Add (new WaitAction(waitBeforeStart));
				Add (new NeatTrailer());
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerBetterWithFriends)
			{
				// The sequence object is built by one delegate after a wait of 5 and executed by
				// another after a further 9.5, so Execute comes after 5 + 9.5 = 14.5 of waiting.
				// Swapping the two delegates would call Execute on a null field.
				Add (new WaitAction(5));
				Add(new DelegateAction(GenerateFiendsTrailer));
				Add (new WaitAction(waitBeforeStart));

				Add(new DelegateAction(ExecuteBetterWithFriendsTrailer));
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
			{
					Add (new WaitAction(waitBeforeStart));
					Add (new BiggerTrailer());
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerImpossibleIsNothing)
			{
				// Same build-then-execute order, with 1.2 + 9.5 = 10.7 of waiting before Execute.
				Add (new WaitAction(1.2f));
				Add(new DelegateAction(GenerateImpossibleIsNothingTrailer));
				Add (new WaitAction(waitBeforeStart));
					
				Add(new DelegateAction(ExecuteImpossibleIsNothingTrailer));
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerFeelLikeThis)
			{
				// Same build-then-execute order, with 10.5 + 9.5 = 20 of waiting before Execute.
				Add (new WaitAction(10.5f));
				Add (new DelegateAction(GenerateFeelThisTrailer));
				Add (new WaitAction(waitBeforeStart));
					
				Add (new DelegateAction(ExecuteFeelThisTrailer));
			}
		}

		/// <summary>
		/// Opening credits: the constructor creates the word texts, OnStart lays them out and
		/// schedules each reveal, and OnFinish destroys the icons and name labels that OnStart
		/// instantiated.
		/// </summary>
		class ShowInitCreditsAction : ActionList {
			private TextMesh m_textPrefab;

			private TextMesh m_thisGuysText;
			private TextMesh m_presentsText;
			private TextMesh[] m_awesomeGuys;
			
			private RalneVioIcon m_ralneVioIcon;
			private EldeViaIcon m_eldeViaIcon;

			/// <summary>
			/// Parent of the first row of words, the two icons, the two name labels and the header
			/// text, so sliding it moves all of them together.
			/// </summary>
			private GameObject m_guysParent;

			public ShowInitCreditsAction()
			{
				m_textPrefab = Resources.Load("simple3DTextLight", typeof(TextMesh)) as TextMesh;

				m_guysParent = new GameObject();
				CreateText("Flat-Cubes",FontType.CorbertRegular);
			
				TextObject flatText = GetText("Flat-Cubes");
				flatText.transform.position = new Vector3(0,-3.2f,0);
				flatText.transform.localScale = Vector3.one * 0.08f;
				// OnStart sets the position, scale and fade of this text again, with different
				// arguments.
				flatText.GenerateFadeMovementShow(0.2f,0.2f,Ease.InCubic, Ease.InCubic,Vector3.left * 0.5f,Vector3.right);

				CreateText("These",FontType.CorbertRegular);
				CreateText("awesome",FontType.CorbertRegular);
				CreateText("guys",FontType.CorbertRegular);
				CreateText("have",FontType.CorbertRegular);
				CreateText("created",FontType.CorbertRegular);
				CreateText("a",FontType.CorbertRegular);
				CreateText("Game",FontType.CorbertRegular);
				CreateText("with",FontType.CorbertRegular);
			}

			protected override void OnStart()
			{
				Color c = StyleManager.Get().GetSpecialColor();
				// Same colour with alpha 0. This is the start value of the name-label colour
				// fades, so those labels begin invisible and end at the full special colour.
				Color c0 = new Color(c.r,c.g,c.b,0);

				// Icon placement as screen fractions: the first icon sits at 36% of the width and
				// 62% of the height, the second is mirrored to 64% of the width, and 0.35 is the
				// base icon scale.
				float scaleA = 0.36f;
				float scaleB = 0.62f;
				float scaleC =0.35f;

				Vector3 textThisGuys = Vector3.down * 0.32f;

				Vector3 finalGuysPosition = new Vector3(0,-0.08f,0);
				Vector3 fadeOffset = new Vector3(0,2f,0);

				// Spawn point away from the layout for the instantiated text meshes; the name
				// labels leave it once their position interpolations start.
				Vector3 hidePosition = Vector3.one * 1000f;
			
				float transitionDuration = 0.50f;

				Ease textLightEaseType = Ease.OutCubic;

				m_thisGuysText = GameObject.Instantiate(m_textPrefab,hidePosition,Quaternion.identity);
				m_thisGuysText.text = "These guys:";
				m_thisGuysText.color = c0;
				m_thisGuysText.transform.localScale = Vector3.one * 0.03f;
				m_thisGuysText.transform.parent = m_guysParent.transform;

				// These
				Vector3 spacing = new Vector3(0.6f,0,0);
				Vector3 offset = Vector3.up * 0.2f;
				float speed = 0.4f;

				// The first row sits at y 2.886 under m_guysParent. Assigning transform.parent
				// keeps the world position in Unity, so the positions set here are world
				// positions.
				TextObject these = GetText("These");
				these.textMesh.anchor = TextAnchor.MiddleLeft;
				these.transform.position = new Vector3(-3.373f,2.886f,0);
				these.transform.localScale = Vector3.one * 0.08f;
				these.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				these.transform.parent = m_guysParent.transform;

				// awesome
				TextObject awesome = GetText("awesome");			
				awesome.transform.position = new Vector3(0.232f,2.886f,0);
				awesome.transform.localScale = Vector3.one * 0.08f;
				awesome.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				awesome.transform.parent = m_guysParent.transform;

				// guys
				TextObject guys = GetText("guys");				
				guys.transform.position = new Vector3(2.633f,2.886f,0);
				guys.transform.localScale = Vector3.one * 0.08f;
				guys.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				guys.transform.parent = m_guysParent.transform;

				// Second row
				Transform secondRowParent = new GameObject().transform;
				// Second-row words get the 0.6 x spacing added; for example, have lands at x =
				// -3.29 + 0.6 = -2.69. They are parented to a fresh object at the origin, so
				// readObjCounters can lift the whole row at once.
				spacing = new Vector3(0.6f,0,0);
				offset = Vector3.up * 0.2f;
				speed = 0.4f;

				TextObject have = GetText ("have");
				have.transform.position = new Vector3(-3.29f,-1.71f,0) + spacing;
				have.transform.localScale = Vector3.one * 0.08f;
				have.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				have.transform.parent = secondRowParent;

				TextObject created = GetText ("created");
				created.transform.position = new Vector3(-1.14f,-1.71f,0) + spacing;
				created.transform.localScale = Vector3.one * 0.08f;
				created.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				created.transform.parent = secondRowParent;

				TextObject a = GetText ("a");
				a.transform.position = new Vector3(0.54f,-1.71f,0) + spacing;
				a.transform.localScale = Vector3.one * 0.08f;
				a.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				a.transform.parent = secondRowParent;

				TextObject game = GetText("Game");
				game.transform.position = new Vector3(1.87f,-1.71f,0) + spacing;
				game.transform.localScale = Vector3.one * 0.08f;
				game.GenerateFadeMovementShow(0.30f,speed,Ease.Explosion,Ease.InCubic,Vector3.right*0.4f,offset);
				game.transform.parent = secondRowParent;

				TextObject with = GetText("with");
				// with stays unparented, so neither the row slide nor the row lift moves it; it is
				// revealed on its own later.
				with.transform.position = new Vector3(0,-0.76f,0);
				with.transform.localScale = Vector3.one * 0.08f;
				with.GenerateFadeMovementShow(0.2f,speed,Ease.InCubic, Ease.InCubic,Vector3.down * 0.2f,offset);
				with.textMesh.alignment = TextAlignment.Center;
				with.textMesh.anchor = TextAnchor.MiddleCenter;

				TextObject flatText = GetText("Flat-Cubes");
				flatText.transform.position = new Vector3(0,-3.2f,0);
				flatText.transform.localScale = Vector3.one * 0.08f;
				flatText.GenerateFadeMovementShow(0.30f,speed,Ease.InCubic, Ease.InCubic,Vector3.left*0.4f,offset);

				m_awesomeGuys = new TextMesh[2];
				m_awesomeGuys[0] = GameObject.Instantiate(m_textPrefab,hidePosition,Quaternion.identity);
				m_awesomeGuys[0].text = "@PixelCrafter";
				m_awesomeGuys[0].color = c0;
				m_awesomeGuys[0].transform.localScale = Vector3.one * 0.02f;
				m_awesomeGuys[0].transform.parent = m_guysParent.transform;
				
				m_awesomeGuys[1] = GameObject.Instantiate(m_textPrefab,hidePosition,Quaternion.identity);
				m_awesomeGuys[1].text = "@ChiptuneMaker";
				m_awesomeGuys[1].color = c0;
				m_awesomeGuys[1].transform.localScale = Vector3.one * 0.02f;
				m_awesomeGuys[1].transform.parent = m_guysParent.transform;
				
				m_ralneVioIcon = RalneVioIcon.GenerateGameObject();
				// Needs a main camera. ScreenToWorldPoint at depth 4.5 turns the screen fractions
				// into a world position.
				m_ralneVioIcon.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width*scaleA,Screen.height*scaleB,4.5f));
				// Scale 0.35 * 1.24 = 0.434, larger than the second icon's 0.35.
				m_ralneVioIcon.transform.localScale = Vector3.one * scaleC * 1.24f;
				m_ralneVioIcon.transform.parent = m_guysParent.transform;

				m_eldeViaIcon = EldeViaIcon.GenerateGameObject(EldeViaIcon.Version.v1);
				m_eldeViaIcon.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width-Screen.width*scaleA,Screen.height*scaleB,4.5f));
				m_eldeViaIcon.transform.localScale = Vector3.one * scaleC;
				m_eldeViaIcon.transform.parent = m_guysParent.transform;
			
				// Renderer.material gives this renderer its own material instance, so only the
				// gamepad icon is recoloured with the palette's special colour.
				gamePadIcon.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;

				// Name labels start 0.40 below their icon (-0.08 plus -0.32) and end 0.32 below
				// it, so each rises 0.08 while fading in over 0.5.
				Vector3 guyIconPosition0 = m_ralneVioIcon.transform.position + finalGuysPosition + textThisGuys;
				Vector3 guyIconPosition1 = m_eldeViaIcon.transform.position + finalGuysPosition + textThisGuys;



				Vector3 guyTextPosition0 = m_ralneVioIcon.transform.position + textThisGuys;
				Vector3 guyTextPosition1 = m_eldeViaIcon.transform.position + textThisGuys;

				// Midpoint between the two label positions, raised by 0.95.
				Vector3 guyCenterTextPosition = Vector3.Lerp(guyTextPosition0,guyTextPosition1,0.5f);
				guyCenterTextPosition += Vector3.up * 0.95f;

				PositionInterpolation[] awesomeGuysInterpolators = new PositionInterpolation[2];
				awesomeGuysInterpolators[0] = new PositionInterpolation(m_awesomeGuys[0].transform, guyIconPosition0, guyTextPosition0,transitionDuration, textLightEaseType);
				awesomeGuysInterpolators[1] = new PositionInterpolation(m_awesomeGuys[1].transform, guyIconPosition1, guyTextPosition1,transitionDuration, textLightEaseType);

				Ease countersEaseType = Ease.InQuad;
				float distance = 11.5f;
				float distanceReturn = 0.6f;

				float readTime = 0.5f;
				float moveTime = 0.4f;

				Vector3 gamePadHover = Vector3.up * 0.4f;

				// Slides m_guysParent, and with it the first row, icons and labels, 11.5 to the
				// left. Meanwhile the gamepad icon moves from 11.5 on the right to the centre.
				// Both moves take 0.4 with InCubic.
				ActionParallelList pressToReturn = new ActionParallelList();
				pressToReturn.Add(new PositionInterpolation(m_guysParent.transform, Vector3.zero, Vector3.left * distance, moveTime, Ease.InCubic));
				pressToReturn.Add(new PositionInterpolation(Trailer.gamePadIcon.transform, Vector3.right * distance + gamePadHover, Vector3.zero + gamePadHover, moveTime, Ease.InCubic));

				distanceReturn = 1.6f;
				moveTime = 0.4f;

				// With distanceReturn now 1.6, the gamepad icon rises from y 0.4 to 1.8, and 0.1
				// later the second row rises 1.6 from the origin.
				ActionParallelList readObjCounters = new ActionParallelList();
				readObjCounters.Add(new PositionInterpolation(Trailer.gamePadIcon.transform, gamePadHover, gamePadHover + Vector3.up * (distanceReturn-0.2f), moveTime, Ease.OutSin));
				readObjCounters.AddWithDelay(new PositionInterpolation(secondRowParent, Vector3.zero, Vector3.up * distanceReturn, moveTime, Ease.OutSin), 0.1f);

				moveTime = 0.3f;

				ActionParallelList readObjCountersThird = new ActionParallelList();
				readObjCountersThird.Add(new PositionInterpolation(Trailer.gamePadIcon.transform, gamePadHover + Vector3.up * distanceReturn, gamePadHover + Vector3.up * (distanceReturn+readTime),moveTime, Ease.OutSin));
				readObjCountersThird.AddWithDelay(new PositionInterpolation(secondRowParent, secondRowParent.position + Vector3.up * distanceReturn, secondRowParent.position + Vector3.up * (distanceReturn+readTime),moveTime, Ease.OutSin),0.1f);
				readObjCountersThird.AddWithDelay(new PositionInterpolation(with.transform, with.transform.position + Vector3.up * distanceReturn, with.transform.position + Vector3.up * (distanceReturn+readTime),moveTime, Ease.OutSin),0.2f);

				// One running timer sets each start offset: awesome 0.10, guys 0.16, first icon
				// 0.34, its label 0.74, second icon 1.04, its label 1.44, have 1.84, created 1.99,
				// a 2.14, Game and the slide 2.54, the lift 3.14, with 3.34, the players 3.94 and
				// Flat-Cubes 5.14.
				ActionParallelList animateIcons = new ActionParallelList();

				float animateIconsTimer = 0.04f;
				// Added without a delay, so these starts at 0 even though the timer begins at
				// 0.04.
				animateIcons.Add(these.Show());

				animateIconsTimer += 0.06f;
				animateIcons.AddWithDelay(awesome.Show(),animateIconsTimer);
				animateIconsTimer += 0.06f;
				animateIcons.AddWithDelay(guys.Show(),animateIconsTimer);

				animateIconsTimer += 0.18f;
				// Icons and labels are wrapped in DelayedAction, while words and groups use
				// AddWithDelay; both take the same running timer value as their offset.
				animateIcons.Add(new DelayedAction(m_ralneVioIcon.Show(),animateIconsTimer));
				animateIconsTimer += 0.4f;
				animateIcons.Add(new DelayedAction(awesomeGuysInterpolators[0],animateIconsTimer));
				animateIcons.Add(new DelayedAction(new TextMeshColorInterpolation(m_awesomeGuys[0], c0,c, transitionDuration, textLightEaseType),animateIconsTimer));

				animateIconsTimer +=0.3f;

				animateIcons.Add(new DelayedAction(m_eldeViaIcon.Show(),animateIconsTimer));

				animateIconsTimer += 0.4f;
				animateIcons.Add(new DelayedAction(awesomeGuysInterpolators[1],animateIconsTimer));
				animateIcons.Add(new DelayedAction(new TextMeshColorInterpolation(m_awesomeGuys[1], c0,c, transitionDuration, textLightEaseType),animateIconsTimer));

				animateIconsTimer += 0.4f;
				animateIcons.Add(new DelayedAction(have.Show(),animateIconsTimer));
				animateIconsTimer += 0.15f;
				animateIcons.Add(new DelayedAction(created.Show(),animateIconsTimer));
				animateIconsTimer += 0.15f;
				animateIcons.Add(new DelayedAction(a.Show(),animateIconsTimer));

				animateIconsTimer += 0.4f;
				animateIcons.Add(new DelayedAction(game.Show(),animateIconsTimer));

				// Shares Game's offset, so the first row slides away as Game appears.
				animateIcons.AddWithDelay(pressToReturn,animateIconsTimer);

				animateIconsTimer += 0.6f;
				animateIcons.AddWithDelay(readObjCounters,animateIconsTimer);
		
				animateIconsTimer += 0.2f;
				animateIcons.AddWithDelay(with.Show(),animateIconsTimer);

				animateIconsTimer += 0.6f;
				// The players action starts 0.6 after with and 1.2 before Flat-Cubes.
				animateIcons.AddWithDelay(new PresentPlayersAction(),animateIconsTimer);

				animateIconsTimer += 1.2f;
				animateIcons.AddWithDelay(flatText.Show(),animateIconsTimer);

				animateIconsTimer += 0.8f;

				// Added before base.OnStart, so the list already holds this child when the base
				// start runs.
				Add(animateIcons);

				ActionParallelList hideGuys = new ActionParallelList();
				hideGuys.Add(new DelayedAction(new PositionInterpolation(m_thisGuysText.transform,guyCenterTextPosition,guyCenterTextPosition + fadeOffset, 0.5f, countersEaseType),0f));
				hideGuys.Add(new DelayedAction(new PositionInterpolation(m_ralneVioIcon.transform,m_ralneVioIcon.transform.position,m_ralneVioIcon.transform.position + fadeOffset, 0.5f, countersEaseType),0.03f));
				hideGuys.Add(new DelayedAction(new PositionInterpolation(m_eldeViaIcon.transform,m_eldeViaIcon.transform.position,m_eldeViaIcon.transform.position + fadeOffset, 0.5f, countersEaseType),0.03f));

				hideGuys.Add(new DelayedAction(new PositionInterpolation(m_awesomeGuys[0].transform,guyTextPosition0,guyTextPosition0 + fadeOffset, 0.5f, countersEaseType),0.08f));
				hideGuys.Add(new DelayedAction(new PositionInterpolation(m_awesomeGuys[1].transform,guyTextPosition1,guyTextPosition1 + fadeOffset, 0.5f, countersEaseType),0.08f));

				base.OnStart();
			}

			protected override void OnFinish()
			{
				// Destroys what OnStart instantiated. It relies on OnStart having run, because
				// these fields are only assigned there.
				base.OnFinish();

				GameObject.Destroy(m_ralneVioIcon.gameObject);
				GameObject.Destroy(m_eldeViaIcon.gameObject);

				foreach(TextMesh guy in m_awesomeGuys)
				{
					GameObject.Destroy(guy.gameObject);
				}
			}
		}

		/// <summary>
		/// Uses the display text as its dictionary key.
		/// </summary>
		public static TextObject CreateText(string name, FontType font)
		{
			return CreateText(name,name,font);
		}

		/// <summary>
		/// A key created again points at the newer text. The text gets the palette's special colour,
		/// centred, at scale 0.12 and the origin.
		/// </summary>
		public static TextObject CreateText(string name, string key, FontType font)
		{
				TextObject text = TextObject.GenerateObject(font);
				text.name = name;
				// The displayed text is always name, not key, so texts with the same words can be
				// stored under different keys.
				text.text = name;

				text.textMesh.alignment = TextAlignment.Center;
				text.textMesh.anchor = TextAnchor.MiddleCenter;
				
				text.SetOpaqueColor(StyleManager.currentPalette.special);
				
				text.transform.localScale = Vector3.one * 0.12f;
				text.transform.position = Vector3.zero;
				
				m_textObjects[key] = text;

				return text;
		}

		/// <summary>
		/// Copies the parent, anchor, font size and local scale, but not position, alignment, text
		/// or colour. The parent is set first, so the copied local scale is relative to the same
		/// parent as the reference.
		/// </summary>
		public static void CopyTextProperties(TextObject textReference, TextObject target)
		{
			target.transform.parent = textReference.transform.parent;
			target.textMesh.anchor =  textReference.textMesh.anchor;
			target.textMesh.fontSize = textReference.textMesh.fontSize;
			target.transform.localScale = textReference.transform.localScale;
		}

		public static TextObject GetText(string name)
		{
			// The Dictionary indexer throws KeyNotFoundException for an unregistered name. Keys
			// compare case-sensitively, so "game" would not find "Game".
			TextObject text = m_textObjects[name];
		
			return text;
		}
		
		partial class IntroduceHerosScreen : ActionParallelList
		{
			private PickUp pickUp;
			private float pickupAppear;

			private int m_preloadedDataIndex = 0;
		}
		/// <summary>
		/// Runs as a queued delegate rather than in the constructor, so the sequence is built only
		/// after the first wait elapses; its Execute delegate depends on this having run first.
		/// </summary>
		void GenerateFiendsTrailer()
		{
			friendsTrailer = new BetterWithFriendsTrailer();
		}
		void GenerateImpossibleIsNothingTrailer()
		{
			impossibleIsNothingTrailer = new ImpossibleIsNothingTrailer();
		}
		void GenerateFeelThisTrailer()
		{
			feelThisTrailer = new FeelLikeThisTrailer();
		}

		/// <summary>
		/// Each Execute method relies on its matching Generate delegate, which is queued earlier in
		/// the same branch.
		/// </summary>
		void ExecuteBetterWithFriendsTrailer()
		{
			friendsTrailer.Execute();
		}
		
	void ExecuteImpossibleIsNothingTrailer()
	{
		impossibleIsNothingTrailer.Execute();
	}

	void ExecuteFeelThisTrailer()
	{
		feelThisTrailer.Execute();
	}

	/// <summary>
	/// Null until the matching Generate delegate runs; each is set and executed only in its own
	/// initial state.
	/// </summary>
	lemon.Action friendsTrailer;
	lemon.Action impossibleIsNothingTrailer;
	lemon.Action feelThisTrailer;

	/// <summary>
	/// Lead-in wait shared by every branch. The friends, impossible and feel branches add their own
	/// literal waits before it.
	/// </summary>
	float waitBeforeStart = 9.5f;
	}
}
