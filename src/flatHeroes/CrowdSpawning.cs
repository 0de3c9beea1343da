/*
 * Runs a chat-driven spawning mode: viewers of a Twitch channel type words in chat, and the
 * component turns them into enemy waves added to the current EnemyManager stage. In the default
 * Options mode, SetupVoting builds three randomized wave bundles, scores them and sorts them into
 * easy, medium and hard. OnTwitchChatMessage counts matching chat votes, and UpdateOptions closes
 * the vote after m_timeToVote seconds, spawns the winner's waves with staggered delays and pays
 * out its score gradually. The winning score raises m_currentDifficulty, which shapes the next
 * round's bundles, and the times at which votes arrived retune the next vote's length. Chat lines
 * that are not votes are echoed to an on-screen chat log.
 */
using System.Collections.Generic;
using UnityEngine;
using TwitchChatter;
using lemon;

namespace flatHeroes
{
	public class CrowdSpawning : MonoBehaviour
	{
		/// <summary>
		/// Set in OnEnable and kept so that OnDisable leaves the same channel it joined.
		/// </summary>
		[HideInInspector]
		public string channelName;

		EnemySpawnerGenerator m_spawnerGenerator;
		EnemyManager m_enemyManager;
		InGameMessageManager m_twitchChat;

		/// <summary>
		/// Camera shake triggered by chat commands; its 1.5 s WaitAction keeps the list active, so
		/// repeated commands within that time do not restart it.
		/// </summary>
		ActionParallelList m_screenShakeAction;
		/// <summary>
		/// When true, every chat line that is not an accepted vote is echoed to m_twitchChat.
		/// </summary>
		bool m_showAllChatMessages = true;
		/// <summary>
		/// Substrings that trigger m_screenShakeAction; matching is case-sensitive because Contains
		/// runs on the raw message text.
		/// </summary>
		string[] m_screenShakeCommands = new string[] { "screenshake", "screen shake" };

		/// <summary>
		/// Starts as Options, the first enum value; only SwapMode changes it.
		/// </summary>
		Mode m_mode;
		/// <summary>
		/// Seconds a vote stays open; starts at m_timeToVoteInit, and SetupVoting's adjustments
		/// keep it within m_timeToVoteMin and m_timeToVoteMax.
		/// </summary>
		float m_timeToVote;
		float m_timeToVoteInit = 35;
		float m_timeToVoteMin = 10;
		float m_timeToVoteMax = 50;
		/// <summary>
		/// Per-user count of accepted votes, cleared at level start; a user who votes again is
		/// counted again.
		/// </summary>
		Dictionary<string, int> m_voterNames = new Dictionary<string, int>(16);
		/// <summary>
		/// Value of m_votingTimer at each accepted vote this round; SetupVoting reduces it to one
		/// number to resize the next vote window, then clears it.
		/// </summary>
		List<float> m_voteTimePassedPerMessage = new List<float>(16);
		Option[] m_currentOptions;
		/// <summary>
		/// Seconds since the current vote opened; it keeps running through the pause after the vote
		/// closes.
		/// </summary>
		float m_votingTimer;
		/// <summary>
		/// Grows by each round's winning score and is capped at 10; SetupVoting reads it to size
		/// and harden the next options.
		/// </summary>
		float m_currentDifficulty;
		/// <summary>
		/// True during the m_timeWaitBeforeVote pause between a closed vote and the next one.
		/// </summary>
		bool m_waitingBeforeShowingNextVote;
		float m_timeWaitBeforeVote = 5;
		int m_numOptions = 3;
		float m_minDifficultyStep = 0.05f;
		float m_maxDifficultyStep = 0.5f;

		/// <summary>
		/// Score still to be paid out from the last winner; any value of 0 or below means nothing
		/// is pending.
		/// </summary>
		float m_pointsToAdd = -1;
		/// <summary>
		/// Points per second used for that payout.
		/// </summary>
		float m_pointsToAddStep;

		/// <summary>
		/// Offset from the header text position to the first option; each later option steps by
		/// m_offsetBetweenOptions.
		/// </summary>
		float initPosX = 0.5f;
		float initPosY = -2;
		Vector3 m_offsetBetweenOptions = new Vector3( 0, -2, 0);

		/// <summary>
		/// Countdown bar under the header; its x scale runs from m_maxTimeBarLength down to 0 as
		/// the vote time runs out.
		/// </summary>
		Quadrilateral m_timerBar;
		/// <summary>
		/// Largest x scale a results bar may reach; once a bar would pass it, m_currentSizePerVote
		/// shrinks for all bars.
		/// </summary>
		float m_maxBarSize = 150;
		float m_defaultSizePerVote = 20;
		float m_currentSizePerVote = 20;
		float m_maxTimeBarLength = 50;
		ActionList m_showVoteTimer;
		ActionList m_hideVoteTimer;

		TextObject m_typeToVoteText;
		ActionParallelList m_showVotingOptionsAction = new ActionParallelList();

		/// <summary>
		/// Icon per enemy type shown beside each option; SetEnemyIcons indexes it directly, so any
		/// type an option can contain needs an entry here.
		/// </summary>
		Dictionary<Enemy.Type, Texture2D> m_enemyIcons;

		enum Mode
		{
			Options,
			RealTime,
			Count
		}

		/// <summary>
		/// Builds every persistent object once: the option widgets, header text, timer bar and its
		/// show and hide sequences, the icon table, the chat log and the shake action. Later
		/// methods only reposition, recolor and replay them.
		/// </summary>
		private void Awake()
		{
			m_spawnerGenerator = new EnemySpawnerGenerator();
			m_enemyManager = EnemyManager.main;

			m_timeToVote = m_timeToVoteInit;

			// Each Option creates its own text, results bar, icons and voter list under this
			// transform.
			m_currentOptions = new Option[ m_numOptions ];
			for( int i = 0 ; i < m_numOptions ; ++i )
			{
				Option option = new Option(transform, i);
				m_currentOptions[ i ] = option;
			}

			m_typeToVoteText = TextObject.GenerateObject(FontType.OpenSansLight);
			m_typeToVoteText.name = "TypeToVote";
			m_typeToVoteText.text = "Type to <b>VOTE!</b>";
			m_typeToVoteText.transform.localScale = Vector3.one * 0.035f;

			m_timerBar = Quadrilateral.GenerateGameObject();
			m_timerBar.SetShapeSquare(0.02f);
			m_timerBar.AddOffset(new Vector3(0.02f, 0, 0));
			// The bar starts inactive and with zero width; m_showVoteTimer activates it and grows
			// it.
			m_timerBar.transform.localScale = new Vector3(0, 1, 1);
			m_timerBar.gameObject.SetActive(false);

			m_showVoteTimer = new ActionList();
			m_showVoteTimer.Add( new ActivateGameObject( m_timerBar.gameObject, true ));
			ScaleInterpolation grow = new ScaleInterpolation(m_timerBar.transform, new Vector3(m_maxTimeBarLength, 1, 1), 0.5f, Ease.InSin);
			// Growing from the current width means replaying the sequence mid-shrink continues
			// from where the bar is instead of jumping.
			grow.useCurrentValueAsStart = true;
			m_showVoteTimer.Add( grow );

			m_hideVoteTimer = new ActionList();
			ScaleInterpolation reduce = new ScaleInterpolation(m_timerBar.transform, new Vector3(0, 1, 1), 0.5f, Ease.InSin);
			reduce.useCurrentValueAsStart = true;
			m_hideVoteTimer.Add(reduce);
			// The deactivation comes after the shrink in the ActionList, so the bar disappears
			// only once it reaches zero width.
			m_hideVoteTimer.Add(new ActivateGameObject(m_timerBar.gameObject, false));

			m_enemyIcons = new Dictionary<Enemy.Type, Texture2D>(16);
			m_enemyIcons.Add(Enemy.Type.SeekingMine, Resources.Load("enemyIcons/seekingMine") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.Ninja, Resources.Load("enemyIcons/ninja") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.BubbleCell, Resources.Load("enemyIcons/bubbleCell") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.Ghost, Resources.Load("enemyIcons/ghost") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.CeilingBall, Resources.Load("enemyIcons/ceilingBall") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.Targeter, Resources.Load("enemyIcons/targeter") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.Missle, Resources.Load("enemyIcons/missile") as Texture2D);
			m_enemyIcons.Add(Enemy.Type.MinigunSquared, Resources.Load("enemyIcons/minigun") as Texture2D);

			m_twitchChat = gameObject.AddComponent<InGameMessageManager>();
			m_twitchChat.timeMode = TimeMode.Real;
			m_twitchChat.initPosX = 0.05f;
			m_twitchChat.initPosY = 0.8f;
			m_twitchChat.messagesCanPush = true;
			m_twitchChat.maxWidth = 1.5f;
			m_twitchChat.maxMessages = 24;
			m_twitchChat.textSize = 0.042f;

			m_twitchChat.fontType = FontType.OpenSansRegular;
			m_twitchChat.appearOffset = new Vector3(-100, 0, 0);

			m_twitchChat.timePerMessage = 30;
			// Init is called after every setting above is assigned.
			m_twitchChat.Init();

			m_screenShakeAction = new ActionParallelList();
			// The shake and a 1.5 s wait run side by side, so the list reports active for at least
			// 1.5 s.
			m_screenShakeAction.Add(new ShakeCameraAction(0.3f, 20.0f, 0.1f));
			m_screenShakeAction.Add(new WaitAction(1.5f));
			
		}

		/// <summary>
		/// The channel name is lowercased for joining, while the player handle receives both the
		/// lowercased and the original spelling.
		/// </summary>
		private void OnEnable()
		{
			channelName = OptionsMenu.Get().GetTwitchChannel().ToLower();
			FHPlayerID.general.SetTwitchHandle(channelName, OptionsMenu.Get().GetTwitchChannel());
			TwitchChatClient.singleton.AddChatListener(OnTwitchChatMessage);
			TwitchChatClient.singleton.JoinChannel(channelName);
		}

		private void OnDisable()
		{
			// Running show sequences are stopped first, then the hide sequences run, so widgets
			// end hidden even when disabled mid-animation.
			if (m_currentOptions != null)
			{
				m_showVotingOptionsAction.Stop();
				for (int i = 0; i < m_numOptions; ++i)
				{
					Option option = m_currentOptions[i];
					option.m_hide.Stop();
					option.m_show.Stop();
					option.optionText.gameObject.SetActive(false);
				}
				m_showVoteTimer.Stop();
				m_hideVoteTimer.Execute();
				m_typeToVoteText.Show().Stop();
				m_typeToVoteText.Hide().Execute();
			}
			// The null check lets disabling proceed when no chat client singleton exists.
			if (TwitchChatClient.singleton != null)
			{
				TwitchChatClient.singleton.LeaveChannel(channelName);
				TwitchChatClient.singleton.RemoveChatListener(OnTwitchChatMessage);
			}
			
		}

		/// <summary>
		/// Resets per-level state, replaces the stage's waves with one generated Beamer wave, lays
		/// out the widgets from the camera and starts the current mode.
		/// </summary>
		public void OnLevelStart()
		{
			m_pointsToAdd = -1;
			m_voterNames.Clear();
			m_voteTimePassedPerMessage.Clear();

			//START CROWD SPAWN
			BezierSpline spline = new BezierSpline();
			spline.AddPoint(Vector3.zero);
			//set stage
			EnemyStage.EnemyWave[] waves = new EnemyStage.EnemyWave[1];
			// SpawnWave copies the stage's waves and appends to them, so this single wave is the
			// starting list each level.
			waves[0] = m_spawnerGenerator.GenerateEnemyWave(Enemy.Type.Beamer, 1, 1, Vector3.up, 60000, 0, 0, spline);
			m_enemyManager.enemyStage.waves = waves;
			m_enemyManager.ResetCount();
			InGameMessageManager.Get().Clear();

			//set variables
			m_votingTimer = 0;
			m_currentDifficulty = 0;

			//visual prep
			Camera cam = Camera.main;
			// Screen point: x is half the width plus 48% of the height, y is 97% of the height,
			// depth 15; at 1920x1080 that is x 1478.4, y 1047.6.
			Vector3 textPos = cam.ScreenToWorldPoint(new Vector3( cam.pixelWidth * 0.5f + cam.pixelHeight * 0.48f , cam.pixelHeight * 0.97f , 15 ) );
			Vector3 initPos = textPos + new Vector3(initPosX, initPosY, 0);
			m_waitingBeforeShowingNextVote = false;

			Color textColor = StyleManager.currentPalette.special;

			// Options stack downward from initPos, each 2 units below the previous one.
			for (int i = 0; i < m_numOptions; ++i)
			{
				m_currentOptions[i].SetFinalPosition(initPos);
				m_currentOptions[i].optionText.color = textColor;
				m_currentOptions[i].resultsBar.color = textColor;
				initPos += m_offsetBetweenOptions;
			}

			m_typeToVoteText.transform.position = textPos + new Vector3(0.2f, -0.7f, 0);
			m_typeToVoteText.GenerateFadeMovementShow(0.4f, 0.2f, Ease.OutCirc, Ease.InSin, Vector3.right * 3.0f, Vector3.right * 3.0f);
			// Alpha starts at 0, so the text is invisible until its show animation runs.
			m_typeToVoteText.color = new Color(textColor.r, textColor.g, textColor.b, 0);

			m_timerBar.transform.position = textPos + new Vector3(0.2f, -1.1f, 0);
			m_timerBar.color = textColor;


			// Only Options mode does work at start; OnRealTimeModeStart is empty.
			if (m_mode == Mode.Options)
			{
				OnOptionsModeStart();
			}
			else if (m_mode == Mode.RealTime)
			{
				OnRealTimeModeStart();
			}
			


		}
		

		
		/// <summary>
		/// Called by the chat client for each message. In RealTime mode a keyword spawns one
		/// sub-wave of an enemy and adds a fixed score; in Options mode a message is a vote only
		/// when it contains an option's label and is at most two characters longer. Accepted votes
		/// record their time; other messages are echoed, with any shake command italicised.
		/// </summary>
		public void OnTwitchChatMessage(ref TwitchChatter.TwitchChatMessage msg)
		{
			bool voted = false;
			switch (m_mode)
			{
				case Mode.RealTime:
					{
						// Checks run top to bottom and stop at the first hit, so a message
						// containing both "mine" and "ghost" spawns mines only.
						if (msg.chatMessagePlainText.Contains("mine"))
						{
							SpawnWave( Enemy.Type.SeekingMine, true );
							Game.challengeMode.AddScore(100);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("tracer"))
						{
							SpawnWave(Enemy.Type.Ninja, true);
							Game.challengeMode.AddScore(200);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("cell"))
						{
							SpawnWave(Enemy.Type.BubbleCell, true);
							Game.challengeMode.AddScore(300);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("ghost"))
						{
							SpawnWave(Enemy.Type.Ghost, true);
							Game.challengeMode.AddScore(500);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("hive"))
						{
							SpawnWave(Enemy.Type.CeilingBall, true);
							Game.challengeMode.AddScore(600);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("needle"))
						{
							SpawnWave(Enemy.Type.PiercingArrows, true);
							Game.challengeMode.AddScore(700);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("targeter"))
						{
							SpawnWave(Enemy.Type.Targeter, true);
							Game.challengeMode.AddScore(1000);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("arrow"))
						{
							SpawnWave(Enemy.Type.Missle, true);
							Game.challengeMode.AddScore(2000);
							voted = true;
						}
						else if (msg.chatMessagePlainText.Contains("meteors"))
						{
							SpawnWave(Enemy.Type.MinigunSquared, true);
							Game.challengeMode.AddScore(3000);
							voted = true;
						}
					}
					break;
				case Mode.Options:
					{
						for (int i = 0; i < m_numOptions; ++i)
						{
							string voteString = GetStringForOptionWaveType( m_currentOptions[i].waveType );
							string lowerCaseString = msg.chatMessagePlainText.ToLower();
							// For the label "hard", "Hard!!" (6 characters) passes and "hardcore"
							// (8 characters) fails; the break means a message counts for at most
							// one option.
							if (lowerCaseString.Contains(voteString.ToLower()) && lowerCaseString.Length <= voteString.Length + 2)// ideally we would only have to do Contains and check the option it's not another option, but if a user writes 'hardcore' and there are 'hard' and 'hardest' we got problems...
							{
								AddVoteToOption( msg.userName, i );
								voted = true;
								break;
							}
						}
					}
					break;
			}

			//if the message was a valid vote message for the audience, save the passed time
			//to the game for correcting the time for the next vote
			if (voted)
			{
				// Time into the current round, read by SetupVoting when the next round starts.
				m_voteTimePassedPerMessage.Add(m_votingTimer);
			}
			else if (m_showAllChatMessages)
			{
				string result = msg.chatMessagePlainText;

				// Every command found is wrapped in italic tags in the echoed text; the shake
				// starts only if none is already running.
				for(int i = 0; i < m_screenShakeCommands.Length; i++)
				{
					string screenShakeCommand = m_screenShakeCommands[i];
					if (msg.chatMessagePlainText.Contains(screenShakeCommand))
					{
						result = result.Replace(screenShakeCommand, "<i>" + screenShakeCommand + "</i>");
						if (!m_screenShakeAction.isActive)
						{
							m_screenShakeAction.Execute();
						}
					}
				}

				// Rich-text tags bold the user name at size 40 before the message text.
				m_twitchChat.ShowMessage("<b><size=40>" + msg.userName + "</size></b>: " + result);
			}
		}

		void Update()
		{
			switch (m_mode)
			{
				case Mode.Options:
					UpdateOptions();
					break;
				case Mode.RealTime:
					UpdateRealTime();
					break;
			}
		}

		/// <summary>
		/// Returns early on the same mode, so a start method runs only on a real switch.
		/// </summary>
		void SwapMode( Mode newMode )
		{
			if (m_mode == newMode) return;

			m_mode = newMode;
			switch (m_mode)
			{
				case Mode.Options:
					OnOptionsModeStart();
					break;
				case Mode.RealTime:
					OnRealTimeModeStart();
					break;
			}
		}

		#region OPTIONS MODE
		/// <summary>
		/// Rebuilds the reveal each round: options appear after 1.0, 1.1 and 1.2 s on top of each
		/// option's own stagger from SetFinalPosition, and the header after 0.5 s. SetupVoting then
		/// fills in texts and icons before any delayed reveal begins.
		/// </summary>
		void OnOptionsModeStart()
		{
			m_showVotingOptionsAction.Clear();
			for (int i = 0; i < m_numOptions; ++i)
			{
				m_showVotingOptionsAction.AddWithDelay(m_currentOptions[i].m_show, 1.0f + i * 0.1f);
			}
			m_showVotingOptionsAction.AddWithDelay(m_typeToVoteText.Show(), 0.5f);
			m_showVotingOptionsAction.Execute();
			
			SetupVoting();
		}

		void OnRealTimeModeStart()
		{

		}

		/// <summary>
		/// Records the vote, then rescales every results bar to votes times m_currentSizePerVote.
		/// Only the voted option plays the animated AddVote; the other bars are set directly.
		/// </summary>
		void AddVoteToOption(string userName, int optionIndex)
		{
			if (m_voterNames.ContainsKey(userName))
			{
				m_voterNames[userName]++;
			}
			else
			{
				m_voterNames.Add(userName, 1);
			}

			m_currentOptions[optionIndex].votes++;
			m_currentOptions[optionIndex].votersTexts.ShowMessage( userName );

			for (int i = 0; i < m_numOptions; ++i)
			{
				int votes = m_currentOptions[i].votes;
				float scale = m_currentSizePerVote * votes;
				// With 20 per vote, 8 votes give 160, which exceeds 150, so the size becomes
				// 18.75; the bar in this iteration still uses 160, while later bars in the loop
				// and later votes use the new size.
				if (scale > m_maxBarSize)
				{
					m_currentSizePerVote = m_maxBarSize / votes;
				}
				if (i == optionIndex)
				{					
					m_currentOptions[i].AddVote( scale);
				}
				else
				{
					m_currentOptions[i].resultsBar.transform.localScale = new Vector3(scale, 1, 1);
				}
			}
		}
		/// <summary>
		/// Each frame it advances the timer, pays out pending score and draws the countdown bar. On
		/// the first frame past m_timeToVote it closes the vote; after the further
		/// m_timeWaitBeforeVote it starts the next round.
		/// </summary>
		void UpdateOptions()
		{
			m_votingTimer += Time.deltaTime;

			if (m_pointsToAdd > 0)
			{
				// Min caps the last frame's payout so the total paid equals the winner's score.
				float pointsThisFrame = Mathf.Min(m_pointsToAddStep * Time.deltaTime, m_pointsToAdd);
				Game.challengeMode.AddScore(pointsThisFrame);
				m_pointsToAdd -= pointsThisFrame;
			}

			// While the grow animation runs it owns the bar's scale; afterwards the bar shows the
			// time left, e.g. 17.5 s into a 35 s vote gives (1-0.5)*50 = 25.
			if (!m_showVoteTimer.isActive)
			{
				float lerp = Mathf.Clamp01(m_votingTimer / m_timeToVote);
				m_timerBar.transform.localScale = new Vector3( (1 - lerp) * m_maxTimeBarLength, 1, 1);
			}

			if (m_votingTimer > m_timeToVote )
			{
				//time passed, show wave

				if (m_waitingBeforeShowingNextVote)
				{
					// With the defaults, the vote closes at 35 s and the next round starts at 40
					// s, when m_votingTimer resets to 0.
					if ( m_votingTimer > m_timeToVote + m_timeWaitBeforeVote )
					{
						OnOptionsModeStart();
						m_waitingBeforeShowingNextVote = false;
						m_votingTimer = 0;
					}
				}
				else
				{
					m_timerBar.gameObject.SetActive(false);
					m_waitingBeforeShowingNextVote = true;
					//minigame finished
					//decide winner
					Option winnerOption = m_currentOptions[0];
					for (int i = 1; i < m_numOptions; ++i)
					{
						Option option = m_currentOptions[i];
						// Ties go to the later option with chance 0.5 per comparison, so a
						// three-way tie picks option 2 half the time and options 0 and 1 a quarter
						// each.
						if (option.votes > winnerOption.votes || (option.votes == winnerOption.votes && Random.value < 0.5f))
						{
							winnerOption = option;
						}
					}

					m_typeToVoteText.Hide().Execute();

					//hide other options
					for (int i = 0; i < m_numOptions; ++i)
					{
						Option option = m_currentOptions[i];
						if ( option != winnerOption)
						{
							// Losing options leave after 0.3 s; the winner is highlighted and
							// leaves halfway through the pause, 2.5 s by default.
							new DelayedAction(option.m_hide, 0.3f).Execute();
						}
						else
						{
							option.m_markSelected.Execute();
							new DelayedAction(option.m_hide, m_timeWaitBeforeVote * 0.5f).Execute();
						}
					}

					for (int j = 0; j < winnerOption.optionWaves.Count; ++j)
					{
						Option.OptionWave wave = winnerOption.optionWaves[ j ];
						// Spreads the winner's waves over the next window: with three waves
						// timeLerp is 0, 1/3 and 2/3, scaled by 0.7, giving waits of 0, 7.35 and
						// 14.7 s for a 35 s vote. With more than three waves, each wave after the
						// first has a 40% chance of an extra push of up to (count-1)/count, so the
						// last of five can reach 1.6, a wait of up to 50.4 s.
						float timeLerp = j / (float)winnerOption.optionWaves.Count;
						if (winnerOption.optionWaves.Count <= 3)
						{
							timeLerp *= 0.7f;
						}
						else if( j > 0 && UnityEngine.Random.value < 0.4f)
						{
							float minSpawnDelayOffset = 0f;
							float maxSpawnDelayOffset = winnerOption.optionWaves.Count - 1; 
							timeLerp += UnityEngine.Random.Range(minSpawnDelayOffset, maxSpawnDelayOffset) / winnerOption.optionWaves.Count;
						}

						float waitTime = m_timeToVote * 0.9f * timeLerp;
						// oneSubWaveOnly is true, so each wave spawns a single sub-wave whatever
						// its spawn rate says, and no message is shown.
						SpawnWave(wave.enemyType, wave.layouts, wave.spawnRate, true, false, waitTime);
					}

					m_pointsToAdd = winnerOption.score;
					// The payout spreads over 85% of the vote time: 6000 points over a 35 s vote
					// is about 201.7 points per second.
					m_pointsToAddStep = m_pointsToAdd / (m_timeToVote * 0.85f);
					// Difficulty grows by score/30000 clamped to 0.05..0.5: 6000 adds 0.2, 600
					// adds 0.05, 20000 adds 0.5; the total stops at 10.
					float roundDifficulty = Mathf.Clamp(((float)winnerOption.score / 30000), m_minDifficultyStep, m_maxDifficultyStep);
					m_currentDifficulty = Mathf.Min( m_currentDifficulty + roundDifficulty, 10);
					Debug.Log("DIFFICULTY (+" + roundDifficulty + "): " + m_currentDifficulty);
				}
			}
			else
			{
				//waiting for voting to end

			}
		}
		/// <summary>
		/// Retunes the vote length from last round's vote times, resets the bars and the countdown,
		/// then generates one bundle of waves per option, scaled by m_currentDifficulty and the
		/// option index. It then sorts the bundles by score and labels them.
		/// </summary>
		void SetupVoting()
		{
			//calculate new time to vote
			if (m_voteTimePassedPerMessage.Count == 0)
			{
				//nothing to do!

			}
			else
			{
				float average = 0;
				for (int i = 0; i < m_voteTimePassedPerMessage.Count; ++i)
				{
					average += m_voteTimePassedPerMessage[i];
				}
				average /= m_voteTimePassedPerMessage.Count;

				// Weighted toward the average and pulled 20% toward the first vote: votes at 10,
				// 20 and 30 s give average 20 and processed 18. With a 35 s window, 18 < 27.5
				// makes the next window 28 s, a value above 30 makes it 38.5 s, and values in
				// between leave it unchanged.
				float timeProcessed = Mathf.Lerp(m_voteTimePassedPerMessage[0] , average, 0.8f );

				//too late votes, increase time
				if (timeProcessed > m_timeToVote - 5)
				{
					m_timeToVote = Mathf.Min(m_timeToVote * 1.1f, m_timeToVoteMax);
				}//too early or only first votes, reduce time 
				else if(timeProcessed < m_timeToVote - 7.5f)
				{
					m_timeToVote = Mathf.Max(m_timeToVote * 0.8f, m_timeToVoteMin);
				}
				Debug.Log("average: " + average + ", processed: " + timeProcessed + ", new time: " + m_timeToVote);
				m_voteTimePassedPerMessage.Clear();
			}
			
			
			

			Color barColor = StyleManager.currentPalette.special;
			m_timerBar.color = barColor;
			m_showVoteTimer.Execute();
			// The per-vote bar size returns to its default each round, undoing the shrinking done
			// by AddVoteToOption.
			m_currentSizePerVote = m_defaultSizePerVote;
			for (int i = 0; i < m_numOptions; ++i)
			{
				m_currentOptions[i].resultsBar.transform.localScale = new Vector3(0, 1, 1);
			}

			//decide waves
			ScenarioArea scenarioArea = ScenarioArea.main;
			PlatformSave[] platformPositions = scenarioArea.c_scenarioPlatforms.GetPlatformList();

			// Wave counts scale with the vote length relative to 20 s; a 35 s window gives 1.75.
			float timeProducedMulti = m_timeToVote / 20.0f;

			for (int optionIndex = 0; optionIndex < m_numOptions; ++optionIndex)
			{
				float minDifficulty = 0;
				// Higher options allow harder spawning options: at difficulty 0 the caps are 0.2,
				// 0.45 and 0.7.
				float maxDifficulty = m_currentDifficulty / 2.5f + 0.2f + 0.25f * optionIndex;

				Option currentOption = m_currentOptions[optionIndex];
				currentOption.score = 0;
				currentOption.optionWaves.Clear();

				// Minimum and maximum full-wave counts step up with difficulty; at difficulty 3,
				// for example, they are 3 and 4.
				int minFullWaveSpawnsForCurrentDifficulty = 2;
				if (m_currentDifficulty > 7.5f)
				{
					minFullWaveSpawnsForCurrentDifficulty = 4;
				}
				else if (m_currentDifficulty > 2.5f)
				{
					minFullWaveSpawnsForCurrentDifficulty = 3;
				}

				int maxFullWaveSpawnsForCurrentDifficulty = 2;
				if (m_currentDifficulty > 9)
				{
					maxFullWaveSpawnsForCurrentDifficulty = 8;
				}
				else if (m_currentDifficulty > 6.5f)
				{
					maxFullWaveSpawnsForCurrentDifficulty = 6;
				}
				else if (m_currentDifficulty > 2)
				{
					maxFullWaveSpawnsForCurrentDifficulty = 4;
				}
				else if (m_currentDifficulty > 1)
				{
					maxFullWaveSpawnsForCurrentDifficulty = 3;
				}

				// Integer Random.Range excludes the upper bound, hence the +1. The count is then
				// scaled by 1.5, 2 or 2.5 per option and capped at 10, before the time multiplier
				// below can raise it again; at difficulty 0, option 2 gets 2, then 5, then 9 for a
				// 35 s window.
				int spawnsInOption = Random.Range(minFullWaveSpawnsForCurrentDifficulty, maxFullWaveSpawnsForCurrentDifficulty + 1);
				spawnsInOption = Mathf.Min( Mathf.RoundToInt( spawnsInOption * (0.5f * optionIndex + 1.5f) ), 10 );
				// A difficulty-based random value plus 0.05, divided by the wave count and capped
				// at 1; at difficulty 0 with 3 waves it is about 0.017.
				float spawnsInBiggestDifficultyTier = Mathf.Min( (Random.Range(m_currentDifficulty * (0.05f + 0.1f * optionIndex), ( m_currentDifficulty * (0.15f + 0.2f * optionIndex))) + 0.05f) / spawnsInOption , 1);
				// Multiplies maxDifficulty when picking spawning options and grows as the wave
				// count falls: option 0 with 3 waves gives 1, option 2 with 5 waves gives 1.4.
				float rareProb = (3f + 2f * optionIndex) / spawnsInOption;

				//last option rares
				if(optionIndex == m_numOptions - 1)
				{
					if(Random.value < 0.8f)
					{
						maxDifficulty = 1;
					}	

					if(m_currentDifficulty > 1 && Random.value < 0.1f)
					{
						spawnsInBiggestDifficultyTier = 0.8f;
						rareProb = 3;
						spawnsInOption = Random.Range(3, 7);
					}
				}

				// Enemy types allowed per option: round(difficulty*1.2 + index*0.2), clamped to
				// 1..4; difficulty 2 and option 1 give round(2.6) = 3.
				int maxEnemyTypesInWave = Mathf.Clamp(Mathf.RoundToInt(m_currentDifficulty * 1.2f + optionIndex * 0.2f), 1, 4);
				spawnsInOption = Mathf.RoundToInt(spawnsInOption * timeProducedMulti);
				List<Enemy.Type> typesInOption = new List<Enemy.Type>();				
				for (int i = 0; i < spawnsInOption; ++i)
				{
					Option.OptionWave optionWave;
					optionWave = new Option.OptionWave();

					EnemySpawnerGenerator.SpawningOptions spawningOptions = m_spawnerGenerator.GetRandomSpawningOptionByDifficulty(minDifficulty, maxDifficulty * rareProb);
					// After the first wave, 40% of picks are redirected, as is any new type once
					// typesInOption holds maxEnemyTypesInWave entries. A redirect usually reuses
					// the first type, or always does when only one type is allowed; otherwise
					// continue skips the slot, so an option can end with fewer waves than
					// spawnsInOption.
					if ( (typesInOption.Count > 0 && Random.value < 0.4f) || (typesInOption.Count >= maxEnemyTypesInWave && !typesInOption.Contains(spawningOptions.enemyType)))
					{
						if (maxEnemyTypesInWave == 1 || Random.value < 0.8f)
						{
							spawningOptions = m_spawnerGenerator.GetRandomSpawningOptionForEnemy(typesInOption[0]);
						}
						else
						{
							continue;
						}
						
					}
					// Repeats are added too, so the count above can reach its limit with fewer
					// distinct types.
					typesInOption.Add(spawningOptions.enemyType);

					//a multiplier to all waves, so the first will have much more
					float waveDifficultMultiplier = spawnsInBiggestDifficultyTier;
					if (m_currentDifficulty < 7)
					{
						// Below difficulty 7, harder spawning options get smaller multipliers: a
						// tier of 0.3 and waveDifficulty 0.3 give 0.3-0.18 = 0.12, clamped to
						// 0.05..1; from 7 up, every wave uses the tier value.
						waveDifficultMultiplier = Mathf.Clamp(spawnsInBiggestDifficultyTier - spawningOptions.waveDifficulty * spawningOptions.waveDifficulty * 2.0f, 0.05f, 1.0f);
					}
					optionWave.enemyType = spawningOptions.enemyType;

					optionWave.layouts = spawningOptions.GetRandomLayoutOption().GenerateSplines(scenarioArea, platformPositions, waveDifficultMultiplier);

					optionWave.spawnRate = spawningOptions.GetRandomSpawnRateOption().GenerateSpawnRates(waveDifficultMultiplier);

					currentOption.optionWaves.Add(optionWave);
					// The score call sums over every wave already in the option, so each new wave
					// re-adds the earlier ones, weighted by the newest wave's difficulty.
					currentOption.score += GetScoreForSpawningOption(currentOption,  spawningOptions);
				}

				currentOption.votes = 0;
			}

			// Three compare-and-swap steps sort options 0 to 2 by ascending score, moving only
			// waves and score so each widget keeps its slot; these fixed indices rely on
			// m_numOptions being 3.
			if (m_currentOptions[2].score < m_currentOptions[1].score)
			{
				SwapOption(m_currentOptions[2], m_currentOptions[1]);
			}
			if( m_currentOptions[1].score < m_currentOptions[0].score)
			{
				SwapOption(m_currentOptions[1], m_currentOptions[0]);
				if (m_currentOptions[2].score < m_currentOptions[1].score)
				{
					SwapOption(m_currentOptions[2], m_currentOptions[1]);
				}
			}
			
			//option strings
			for( int i = 0; i < m_numOptions; ++i)
			{				
				m_currentOptions[i].votersTexts.Clear();				

				Option.WaveType waveType = Option.WaveType.Easy;
				switch (i)
				{
					case 0:
						waveType = Option.WaveType.Easy;
						break;
					case 1:
						waveType = Option.WaveType.Medium;					
						break;
					case 2:
						waveType = Option.WaveType.Hard;
						// Hard becomes Crazy when its score exceeds 2.5 times the other two
						// combined; with 3000 and 5000 it needs more than 20000.
						if(m_currentOptions[i].score > (m_currentOptions[0].score + m_currentOptions[1].score) * 2.5f)
						{
							waveType = Option.WaveType.Crazy;
						}
						break;
				}
				m_currentOptions[i].waveType = waveType;
				
				SetupNameAndIconForSpawningOption(i, m_currentOptions[i] );
			}
		}

		/// <summary>
		/// Exchanges only waves and score; votes, waveType and the widgets stay with their slot.
		/// </summary>
		void SwapOption( Option a, Option b)
		{
			List<Option.OptionWave> tempWaves = a.optionWaves;
			a.optionWaves = b.optionWaves;
			b.optionWaves = tempWaves;

			int tempScore = a.score;
			a.score = b.score;
			b.score = tempScore;
		}
		

		/// <summary>
		/// Score is round((waveDifficulty+0.05)*total spline length*10)*100 plus 25 per spawn point
		/// across all layouts; difficulty 0.3 over 12 units with 10 points gives 42*100 + 250 =
		/// 4450.
		/// </summary>
		int GetScoreForSpawningOption(Option option, EnemySpawnerGenerator.SpawningOptions spawningOptions)
		{
			int subWaves = 0 ;
			float totalDistance = 0;
			for(int i = 0; i < option.optionWaves.Count; ++i)
			{
				Option.OptionWave optionWave = option.optionWaves[i];
				for( int j = 0; j < optionWave.layouts.Count; ++j)
				{
					EnemySpawnerGenerator.LayoutOption.Layout layout = optionWave.layouts[j];

					layout.spline.ComputeSplineDistances();
					float distance = layout.spline.GetTotalDistance();					
					int minPoints = 2;
					// A single-point spline counts as 5 units and at least 1 point; longer splines
					// count at least 2 points.
					if(layout.spline.m_points.Count == 1)
					{// if the distance is 0 => spline is degenerated
						distance = 5;
						minPoints = 1;
					}
					int pointsInLayout = Mathf.Max(minPoints, Mathf.RoundToInt(optionWave.spawnRate.pointsAlongSplinePerUnit * distance) );

					subWaves += pointsInLayout ;
					totalDistance += distance;
				}
			}

			int score = Mathf.RoundToInt(Mathf.RoundToInt( (spawningOptions.waveDifficulty + 0.05f) * totalDistance * 10.0f ) * 100 ) + subWaves * 25;
			return score;
		}

		/// <summary>
		/// The label shows the wave-type word in quotes followed by the formatted score; icons get
		/// one entry per distinct enemy type, in the order first seen.
		/// </summary>
		void SetupNameAndIconForSpawningOption(int index, Option option )
		{
			TextMesh optionTextMesh = option.optionText;
			
			string enemyTypeString = string.Empty;
			int numOptionWaves = option.optionWaves.Count;
			List<Enemy.Type> usedTypes = new List<Enemy.Type>(4);
			for (int i = 0; i < option.optionWaves.Count; ++i)
			{
				Enemy.Type type = option.optionWaves[i].enemyType;
				if( !usedTypes.Contains(type))
				{
					usedTypes.Add( type );
				}
			}
			
			enemyTypeString = GetStringForOptionWaveType( option.waveType );

			optionTextMesh.text = "'" + enemyTypeString + "'<size=40> (+" + OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(option.score, OnlineLeaderboards.ScoreFormat.Points) + ")</size>";
			option.SetEnemyIcons( usedTypes, m_enemyIcons, StyleManager.currentPalette.special );
		}

		string ChooseWord(float emptyChance, string[] wordCollection, float scoreProgress, string resultIfEmpty )
		{
			// Picks a rounded random index between -emptyChance*length and scoreProgress*length;
			// with 4 words, emptyChance 0.5 and progress 1 the range is -2..4, so negative results
			// and a rounded 4 both fall back to resultIfEmpty.
			int targetIndex = Mathf.RoundToInt( Random.Range(-emptyChance * wordCollection.Length, Mathf.Lerp(0, wordCollection.Length, scoreProgress) ) );
			if( targetIndex >= 0 && targetIndex < wordCollection.Length)
			{
				return wordCollection[targetIndex];
			}
			return resultIfEmpty;
		}

		/// <summary>
		/// These words are also the vote keywords matched in OnTwitchChatMessage, so changing one
		/// changes what chat must type; values outside the four labels, such as Count, get the
		/// fallback string.
		/// </summary>
		string GetStringForOptionWaveType( Option.WaveType waveType )
		{
			switch( waveType )
			{
				case Option.WaveType.Easy:
					return "easy";
				case Option.WaveType.Medium:
					return "medium";
				case Option.WaveType.Hard:
					return "hard";
				case Option.WaveType.Crazy:
					return "crazy";
			}
			return "cuac";
		}

		/// <summary>
		/// Maps enemy types to short words; types not listed get the fallback.
		/// </summary>
		string GetEnemyBaseName(Enemy.Type enemyType)
		{
			switch (enemyType)
			{
				case Enemy.Type.SeekingMine:
					return "mine";
				case Enemy.Type.Ninja:
					return "tracer";
				case Enemy.Type.BubbleCell:
					return "bubble";
				case Enemy.Type.Ghost:
					return "ghost";
				case Enemy.Type.CeilingBall:
					return "hive";
				case Enemy.Type.PiercingArrows:
					return "needle";
				case Enemy.Type.Targeter:
					return "bomb";
				case Enemy.Type.Missle:
					return "arrow";
				case Enemy.Type.MinigunSquared:
					return "meteor";
			}
			return "shape";
		}

		void UpdateRealTime()
		{

		}

		/// <summary>
		/// Used by the RealTime keywords: picks a random spawning option for the type and spawns it
		/// at multiplier 0.5 as one sub-wave with a message, regardless of showMessage.
		/// </summary>
		void SpawnWave( Enemy.Type enemyType, bool showMessage )
		{
			float difficultMultiplier = 0.5f;

			EnemySpawnerGenerator.SpawningOptions spawningOptions = m_spawnerGenerator.GetRandomSpawningOptionForEnemy(enemyType);
			SpawnWave(spawningOptions, difficultMultiplier, true, true);
		}

		/// <summary>
		/// Draws a random layout and spawn rate, builds splines from the current platforms, then
		/// spawns with no extra delay.
		/// </summary>
		void SpawnWave(EnemySpawnerGenerator.SpawningOptions spawningOptions, float difficultyMultiplier, bool oneSubWaveOnly, bool showMessage)
		{
			//spawn spline from platforms
			EnemySpawnerGenerator.LayoutOption layoutOption = spawningOptions.GetRandomLayoutOption();
			EnemySpawnerGenerator.SpawnRateOption spawnRateOption = spawningOptions.GetRandomSpawnRateOption();

			ScenarioArea scenarioArea = ScenarioArea.main;
			PlatformSave[] platformPositions = scenarioArea.c_scenarioPlatforms.GetPlatformList();
			List<EnemySpawnerGenerator.LayoutOption.Layout> layouts = layoutOption.GenerateSplines(scenarioArea, platformPositions, difficultyMultiplier);

			EnemySpawnerGenerator.SpawnRateOption.SpawnRate spawnRate = spawnRateOption.GenerateSpawnRates(difficultyMultiplier);

			SpawnWave(spawningOptions.enemyType, layouts, spawnRate, oneSubWaveOnly, showMessage, 0 );
		}

		/// <summary>
		/// Copies the stage's wave array, appends one wave per layout and stores the new array
		/// back. Each wave's spawn timer is the stage's current spawnTimer plus extraDelay.
		/// </summary>
		void SpawnWave(Enemy.Type enemyType, List<EnemySpawnerGenerator.LayoutOption.Layout> layouts, EnemySpawnerGenerator.SpawnRateOption.SpawnRate spawnRate, bool oneSubWaveOnly, bool showMessage, float extraDelay )
		{			
			List<EnemyStage.EnemyWave> newWaves = new List<EnemyStage.EnemyWave>( m_enemyManager.enemyStage.waves );
			int layoutsCount = layouts.Count;
			float delay = EnemyManager.main.enemyStage.spawnTimer;
			for (int i = 0; i < layoutsCount; ++i)
			{
				EnemySpawnerGenerator.LayoutOption.Layout waveLayout = layouts[i];

				waveLayout.spline.ComputeSplineDistances();
				float distance = waveLayout.spline.GetTotalDistance();
				int minPoints = 1;
				if (waveLayout.spline.m_points.Count == 1)
				{// if the distance is 0 => spline is degenerated
					distance = 5;
					minPoints = 1;
				}
				int numSubWaves = spawnRate.numSubWaves;
				if (oneSubWaveOnly)
				{
					numSubWaves = 1;
				}

				// Points are pointsAlongSplinePerUnit times the length, rounded and at least 1;
				// 0.5 per unit over 12 units gives 6.
				int pointsInLayout = Mathf.Max( minPoints, Mathf.RoundToInt(spawnRate.pointsAlongSplinePerUnit * distance));
				float spawnTimer = extraDelay + delay;
				EnemyStage.EnemyWave wave = m_spawnerGenerator.GenerateEnemyWave( enemyType, pointsInLayout, numSubWaves, waveLayout.spawnUp, spawnTimer, spawnRate.interval, 0, waveLayout.spline );

				newWaves.Add(wave);
			}


			m_enemyManager.enemyStage.waves = newWaves.ToArray();

			if (showMessage)
			{
				// The message shows the enemy enum's name.
				InGameMessageManager.Get().ShowMessage(enemyType.ToString());
			}
		}

		#endregion

		/// <summary>
		/// One on-screen choice: its waves, votes, score and label, plus the widgets and action
		/// sequences that show, hide, highlight and animate votes. The bar, icons and voter list
		/// are children of optionText, so moving the text moves them all.
		/// </summary>
		private class Option
		{
			public List<OptionWave> optionWaves;
			public int votes;
			public int score;
			public WaveType waveType;

			public enum WaveType
			{
				Easy,
				Medium,
				Hard,
				Crazy,
				Count
			}

			public struct OptionWave
			{
				public Enemy.Type enemyType;

				public List<EnemySpawnerGenerator.LayoutOption.Layout> layouts;
				public EnemySpawnerGenerator.SpawnRateOption.SpawnRate spawnRate;
			}

			public Quadrilateral resultsBar;
			public TextMesh optionText;
			/// <summary>
			/// Sets this option's show stagger in SetFinalPosition.
			/// </summary>
			int m_index;


			List<ImageObject3DQuad> m_imageObjects;
			int m_maxIcons = 4;
			public InGameMessageManager votersTexts;

			ScaleInterpolation m_barScaleInterpolationStretch;
			ScaleInterpolation m_barScaleInterpolationFinal;
			ActionParallelList m_addVote;
			Vector3 defaultIconOffset = new Vector3(-4.5f, 0, 0);
			float defaulIconScale = 10.5f;

			public ActionParallelList m_show = new ActionParallelList();
			public ActionParallelList m_hide = new ActionParallelList();
			public ActionParallelList m_markSelected = new ActionParallelList();
			/// <summary>
			/// Refilled each round by SetEnemyIcons and played as part of m_markSelected.
			/// </summary>
			ActionParallelList m_markSelectedIcons = new ActionParallelList();
			
			/// <summary>
			/// Builds the widgets once; the text starts inactive until m_show activates it.
			/// </summary>
			public Option(Transform parentTransform, int index )
			{
				float optionSelectedScale = 0.055f;
				m_index = index;

				Vector3 barOffset = new Vector3(0, -3.8f, 0);

				TextMesh simple3DText = Resources.Load("simple3DTextLight", typeof(TextMesh)) as TextMesh;
				optionText = GameObject.Instantiate(simple3DText);
				optionText.anchor = TextAnchor.MiddleLeft;
				optionText.transform.parent = parentTransform;
				optionText.name = "CrowdSpawningOption " + m_index;
				optionText.transform.localScale = Vector3.one * optionSelectedScale;
				resultsBar = Quadrilateral.GenerateGameObject();
				resultsBar.SetShapeSquare(0.1f);
				resultsBar.AddOffset(new Vector3(0.1f,0,0));
				resultsBar.transform.parent = optionText.transform;
				resultsBar.transform.localPosition = barOffset;
				resultsBar.transform.localScale = new Vector3(0, 1, 1);

				m_imageObjects = new List<ImageObject3DQuad>(m_maxIcons);

				for(int i = 0; i < m_maxIcons; ++i)
				{
					ImageObject3DQuad imageObject = ImageObject3DQuad.GenerateObject(true);
					imageObject.transform.parent = optionText.transform;
					imageObject.transform.localPosition = defaultIconOffset;
					imageObject.transform.localScale = Vector3.one * defaulIconScale;
					m_imageObjects.Add(imageObject);
				}

				optionWaves = new List<OptionWave>();
				
				GameObject message3DHolder = new GameObject();				
				votersTexts = message3DHolder.AddComponent<InGameMessageManager>();
				votersTexts.gameObject.transform.parent = optionText.transform;
				votersTexts.maxMessages = 4;
				votersTexts.maxMessages = 4;
				votersTexts.textSize = 0.04f;
				votersTexts.appearOffset = new Vector3(100, 0, 0);
				votersTexts.timePerMessage = 5;
				votersTexts.messagesCanPush = true;
				votersTexts.minTimePerMessage = 2;
				votersTexts.anchorTransform = optionText.transform;
				votersTexts.Init();


				optionText.gameObject.SetActive(false);

				m_addVote = new ActionParallelList();
				
				ActionList barScaleList = new ActionList();
				// Both interpolations get their targets from AddVote through Set before each run.
				m_barScaleInterpolationStretch = new ScaleInterpolation( resultsBar.transform, Vector3.zero, 0.05f, Ease.OutSin);
				m_barScaleInterpolationStretch.useCurrentValueAsStart = true;
				m_barScaleInterpolationFinal = new ScaleInterpolation(resultsBar.transform, Vector3.zero, 0.1f, Ease.Explosion);
				m_barScaleInterpolationFinal.useCurrentValueAsStart = true;
				barScaleList.Add(m_barScaleInterpolationStretch);
				barScaleList.Add(m_barScaleInterpolationFinal);

				ActionParallelList optionTextEffect = new ActionParallelList();
				// Pulses the text to 102% of its scale and back.
				optionTextEffect.Add( new ScaleInterpolation(optionText.transform, optionSelectedScale, optionSelectedScale * 1.02f, 0.05f, Ease.OutSin) );
				optionTextEffect.AddWithDelay(new ScaleInterpolation(optionText.transform, optionSelectedScale * 1.02f, optionSelectedScale, 0.03f, Ease.OutSin), 0.1f);

				m_addVote.Add(barScaleList);
				m_addVote.Add(optionTextEffect);

				// Highlight for the winner: a small camera shake, a 10% text swell, a return to
				// size after 0.8 s, and the icon pop.
				m_markSelected.Add(new ShakeCameraAction(0.15f, 1.0f, 0.05f));
				m_markSelected.Add(new ScaleInterpolation(optionText.transform, optionSelectedScale, optionSelectedScale * 1.1f, 0.2f, Ease.InBackLight));
				m_markSelected.AddWithDelay(new ScaleInterpolation(optionText.transform, optionSelectedScale * 1.1f, optionSelectedScale, 0.5f, Ease.OutSin), 0.8f);
				m_markSelected.Add(m_markSelectedIcons);

			}


			/// <summary>
			/// Places the text 5 units right of its slot and rebuilds m_show and m_hide for that
			/// slot. Show fades in and slides to the slot after m_index*0.3 s (0, 0.3, 0.6 s); hide
			/// fades and slides back out and deactivates after 0.5 s. OnLevelStart calls it before
			/// any round starts.
			/// </summary>
			public void SetFinalPosition( Vector3 finalPosition )
			{
				Vector3 offScreenPostion = finalPosition + new Vector3(5, 0, 0);
				optionText.transform.position = offScreenPostion;

				
				float waitTime = m_index * 0.3f;

				m_show.Clear();
				m_show.AddWithDelay(new ActivateGameObject(optionText.gameObject, true), waitTime);
				m_show.AddWithDelay(new TextMeshColorAlphaInterpolation(optionText, 1, 0.7f, Ease.InOutSin), waitTime);
				PositionInterpolation posAction = new PositionInterpolation(optionText.transform, offScreenPostion, finalPosition, 0.7f, Ease.OutSin);
				posAction.useCurrentValueAsStart = true;
				posAction.useLocalValues = false;
				m_show.AddWithDelay(posAction, waitTime);

				m_hide.Clear();
				m_hide.Add(new TextMeshColorAlphaInterpolation(optionText, 0, 0.5f, Ease.InOutSin));
				PositionInterpolation posAction2 = new PositionInterpolation(optionText.transform, finalPosition, offScreenPostion, 0.5f, Ease.InBackLight);
				posAction2.useCurrentValueAsStart = true;
				posAction2.useLocalValues = false;
				m_hide.Add(posAction2);
				m_hide.AddWithDelay(new ActivateGameObject(optionText.gameObject, false), 0.5f);
			}

			/// <summary>
			/// Activates one slot per type and arranges them: one or two stacked at full size,
			/// three or four in a grid at 63% size. The count must not exceed m_maxIcons, and each
			/// type needs a dictionary entry.
			/// </summary>
			public void SetEnemyIcons( List<Enemy.Type> enemyTypes, Dictionary<Enemy.Type, Texture2D> enemyIconsDictionary, Color color )
			{
				int i = 0;
				int count = enemyTypes.Count;
				for (; i < count; ++i)
				{
					m_imageObjects[i].gameObject.SetActive(true);
					m_imageObjects[i].color = color;
					m_imageObjects[i].image = enemyIconsDictionary[enemyTypes[i]];
				}

				switch (count)
				{
					case 1:
						{
							m_imageObjects[0].transform.localPosition = defaultIconOffset;
							m_imageObjects[0].transform.localScale = Vector3.one * defaulIconScale;
							break;
						}
					case 2:
						{
							m_imageObjects[0].transform.localPosition = defaultIconOffset;
							m_imageObjects[0].transform.localScale = Vector3.one * defaulIconScale;
							m_imageObjects[1].transform.localPosition = defaultIconOffset - Vector3.up * 7;
							m_imageObjects[1].transform.localScale = Vector3.one * defaulIconScale;
							break;
						}
					case 3:
						{
							m_imageObjects[0].transform.localPosition = defaultIconOffset + new Vector3(-2.8f, 0.7f);
							m_imageObjects[0].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							m_imageObjects[1].transform.localPosition = defaultIconOffset + new Vector3(0.9f, 0.7f);
							m_imageObjects[1].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							m_imageObjects[2].transform.localPosition = defaultIconOffset + new Vector3(-1.4f, -5.75f);
							m_imageObjects[2].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							break;
						}
					case 4:
						{
							m_imageObjects[0].transform.localPosition = defaultIconOffset + new Vector3(-2.8f, 0.7f);
							m_imageObjects[0].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							m_imageObjects[1].transform.localPosition = defaultIconOffset + new Vector3(0.9f, 0.7f);
							m_imageObjects[1].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							m_imageObjects[2].transform.localPosition = defaultIconOffset + new Vector3(-2.8f, -5.75f);
							m_imageObjects[2].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							m_imageObjects[3].transform.localPosition = defaultIconOffset + new Vector3(0.9f, -5.75f);
							m_imageObjects[3].transform.localScale = Vector3.one * defaulIconScale * 0.63f;
							break;
						}
				}

				m_markSelectedIcons.Clear();
				for (int j = 0; j < count; ++j)
				{
					// The selection pop grows each icon to 1.2 times its current layout scale.
					m_markSelectedIcons.Add(new ScaleInterpolation(m_imageObjects[j].gameObject.transform, m_imageObjects[j].transform.localScale.x * 1.2f, 0.2f, Ease.Explosion));
				}

				// i continues from count, so only the unused slots are hidden.
				for(; i < m_maxIcons; ++i)
				{
					m_imageObjects[i].gameObject.SetActive(false);
				}
			}

			/// <summary>
			/// Stretches the bar to double height at its current width, then settles it to barScale
			/// width and normal height, alongside a text pulse.
			/// </summary>
			public void AddVote(float barScale)
			{
				m_barScaleInterpolationStretch.Set(new Vector3(resultsBar.transform.localScale.x, 2, 1));
				m_barScaleInterpolationFinal.Set(new Vector3(barScale, 1, 1));
				m_addVote.ExecuteMolon();
			}
		}


		//this action is for FAKE VOTES
		public class AddFakeVoteToOptionAction : lemon.Action
		{
			private CrowdSpawning m_target;
			private string m_username;
			private int m_optionIndex;

			/// <summary>
			/// Action that casts one vote through AddVoteToOption for the given user and option.
			/// </summary>
			public AddFakeVoteToOptionAction(CrowdSpawning target, string username, int optionIndex)
			{
				m_target = target;
				m_username = username;
				m_optionIndex = optionIndex;
			}

			/// <summary>
			/// Returns Stopped after one call, so each run adds exactly one vote.
			/// </summary>
			protected override ActionStatus Step()
			{
				m_target.AddVoteToOption(m_username, m_optionIndex);
				return ActionStatus.Stopped;
			}
		}
	}
}
