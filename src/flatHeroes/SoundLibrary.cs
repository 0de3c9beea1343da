/*
 * Keeps the game's sound effects and the AudioSources they play on. Awake makes the first instance
 * the one Get returns, creates a dummy source and fills every effect slot below EffectList.None,
 * loading a clip from Resources for each empty slot. Sources are pooled per player instance and
 * kind under one dictionary key, and reused once they stop playing. The PlaySound methods and the
 * nested actions play nothing themselves; they hand the effect to a SoundEffectPlayer, which is
 * the main one unless a CallPlaySoundAction was given its own.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	/// <summary>
	/// Scene singleton holding one SoundEffect per EffectList value (soundEffects is indexed by
	/// the enum) and the audio sources that SoundEffectPlayer plays them on, kept apart for each
	/// player instance.
	/// </summary>
	public class SoundLibrary : MonoBehaviour
	{
		/// <summary>
		/// Entries named with a trailing number follow one another, since callers step through
		/// them (MenuGood0 + i, CountDownPiece0 + j, SpeedHatTicks + level, ...). None is the count
		/// and stays last.
		/// </summary>
		public enum EffectList
		{
			// Heroes
			Jump,
			PlayerDash,
			AirStop,
			WalkStep,
			PlayerDie,
			PlayerReconstruct,
			PlayerJoin,
			PlayerLeft,
			MeleeAttackA,
			MeleeAttackB,
			Repel,
			CouldntAttackNow,
			PrepareCharge,
			Charge,
			FinishCharge,
			AbortCharge,
			ShootBullet,
			RepelBullet,
			BulletHitPlayer,
			BulletHitEnemy,
			BulletHitScenario,
			ShieldShow,
			ShieldAbsorbAttack,
			ChunkTouchChunk,
			ChunkTouchPlayer,
			ChunkTouchScenario,
			DangerWallKill,
			AwesomeEffectGain,
			AwesomeEffectLost,
			UsePickUp,
			PickUpAppear,
			PickUpHide,
			PickUpReconstruct,
			GainWinnerSquare,
			StartModifier,
			EndModifier,

			// Enemies
			MissileAppear,
			MissileChase,
			MissileCrash,
			GhostAppear,
			GhostExplode,
			SwapperAppear,
			SwapperDie,
			NinjaAppear,
			NinjaPreview,
			NinjaDash,
			NinjaDestroy,
			ShotgunAppear,
			ShotgunShoot,
			SeekingMineAppear,
			SeekingMineTarget,
			SeekingMineExplode,
			SuperBombAppear,
			SuperBombExplode,
			TargeterAppear,
			TargeterSeek,
			TargeterTargeted,
			TargeterLaunch,
			TargeterExplode,
			BeamerAppear,
			BeamerLaunch,
			BeamerRayLoop,
			BeamerRayDisappear,
			StrecherAppear,
			StrecherExpand,
			StrecherRay,
			MinigunAppear,
			MinigunLaunch,
			MinigunAir,
			MinigunSquareExplode,
			JailAppear,
			JailTrap,
			JailReduce,
			JailBreak,

			// Interface
			CancelButton,
			CantSelectOption,
			CouldntStartGame,
			HoldButton,
			PressButton,
			MenuSelectOption,
			OnPressStart,
			PauseIn,
			PauseOut,
			CountDown0,
			CountDown1,
			CountDown2,
			FillBar,
			CountDownPiece0,
			CountDownPiece1,
			CountDownPiece2,
			CountDownPlay,
			MenuGood0,
			MenuGood1,
			MenuGood2,
			MenuGood3,
			LevelFinished,
			TickStamp0,
			TickStamp1,
			SpeedHatTicks,
			SpeedHatTicks1,
			SpeedHatTicks2,
			SpeedHatTicks3,
			SpeedHatTicks4,
			SpeedHatTicks5,
			SpeedHatTicks6,
			SpeedHatTicks7,
			SpeedHatTicks8,
			SpeedHatTicks9,
			SpeedHatTicks10,
			SpeedHatTicks11,
			SpeedHatTicks12,
			SpeedHatTicks13,
			SpeedHatTicks14,
			SpeedHatTicks15,
			SpeedHatTicks16,
			ProgressBar_Celebration_Touch,
			ProgressBar_Celebration_Touch1,
			ProgressBar_Celebration_Touch2,
			ProgressBar_Celebration_Touch3,
			ProgressBar_Celebration_Touch4,
			ProgressBar_Celebration_Touch5,
			ProgressBar_Celebration_Touch6,
			ProgressBar_Celebration_Touch7,
			ProgressBar_Celebration_Touch8,
			ProgressBar_Celebration_Touch9,
			ProgressBar_Celebration_Touch10,
			ProgressBar_Celebration_Touch11,
			ProgressBar_Celebration_Touch12,
			ProgressBar_Celebration_Touch13,
			ProgressBar_Celebration_Touch14,
			ProgressBar_Celebration_Touch15,
			WorldLevelComplete0,
			WorldLevelComplete1,
			WorldLevelComplete2,
			WorldLevelComplete3,
			WorldLevelComplete4,
			WorldLevelComplete5,
			RalneVioIcon,
			EldeViaIcon,

			// Bosses
			DasherDash,
			DasherHitWall,
			DasherDamage,
			DasherDie,
			SnakeHitPointAppear,
			SnakeDestroyHitPoint,
			SnakeExplodeHead,
			SnakeHide,
			SnakeDie,
			SuddenBombHit,
			SuddenBombExplode,
			SuddenBombMiniBombExploplode,
			SuddenBombDie,

			/// <summary>
			/// Its value is the number of effects, which FillEffects uses as the slot count.
			/// soundEffects is matched to effects by position only, so a value added anywhere but
			/// at the end moves every later effect onto another entry.
			/// </summary>
			None
		}

		private static SoundLibrary ms_instance = null;

		public SoundEffect[] soundEffects = new SoundEffect[0];

		public AudioSource dummySource { get; private set; }

		private enum SourceKind { Normal, Looped, RealTime }

		/// <summary>
		/// Keyed by instanceIndex * 3 + kind, with one list per player instance and kind; the lists
		/// only grow, since sources are never removed.
		/// </summary>
		private Dictionary<int, List<AudioSource>> m_sources = new Dictionary<int, List<AudioSource>>();

		public static SoundLibrary Get()
		{
			return ms_instance;
		}

		void Awake()
		{
			// A second instance does not replace the first as the one Get returns, but it still
			// makes its own dummy source and fills its own effects.
			if (ms_instance == null)
				ms_instance = this;

			dummySource = CreateSource("Dummy Source");
			FillEffects();
		}

		/// <summary>
		/// Gives every effect without an entry one holding a placeholder clip named after it.
		/// </summary>
		private void FillEffects()
		{
			int count = (int)EffectList.None;
			// This only grows the array. Resize fills the new tail with null, which the loop below
			// then fills, and a longer array keeps its extra entries.
			if (soundEffects.Length < count)
				System.Array.Resize(ref soundEffects, count);

			for (int i = 0; i < count; i++)
			{
				if (soundEffects[i] == null)
				{
					SoundEffect effect = new SoundEffect();
					// The path is the enum name, for example sounds/PlayerDash; when there is no
					// such clip, the effect gets an empty list rather than staying null.
					AudioClip clip = Resources.Load("sounds/" + (EffectList)i, typeof(AudioClip)) as AudioClip;
					effect.soundList = clip != null ? new AudioClip[] { clip } : new AudioClip[0];
					soundEffects[i] = effect;
				}
			}
		}

		/// <summary>
		/// Null for None or a value past the library, which SoundEffectPlayer answers with the
		/// dummy source.
		/// </summary>
		public SoundEffect GetSoundEffect(EffectList effect)
		{
			int index = (int)effect;
			// The None check matters when the array is longer than the enum, since None would then
			// index a real entry.
			if (index < 0 || index >= soundEffects.Length || effect == EffectList.None)
				return null;
			return soundEffects[index];
		}

		public AudioSource GetSource(int instanceIndex, float volume, float pitch)
		{
			return GetFreeSource(instanceIndex, SourceKind.Normal, volume, pitch);
		}

		public AudioSource GetSourceLooped(int instanceIndex, float volume, float pitch)
		{
			return GetFreeSource(instanceIndex, SourceKind.Looped, volume, pitch);
		}

		public AudioSource GetSourceRealTime(int instanceIndex, float volume, float pitch)
		{
			return GetFreeSource(instanceIndex, SourceKind.RealTime, volume, pitch);
		}

		/// <summary>
		/// A source of that player and kind that is not playing, or a new one when all are busy.
		/// </summary>
		private AudioSource GetFreeSource(int instanceIndex, SourceKind kind, float volume, float pitch)
		{
			// The key is unique for any instanceIndex, since kind is 0 to 2: player 2's looped
			// sources sit under 2 * 3 + 1 = 7 and its real-time ones under 8.
			int key = instanceIndex * 3 + (int)kind;
			List<AudioSource> sources;
			if (!m_sources.TryGetValue(key, out sources))
			{
				sources = new List<AudioSource>();
				m_sources.Add(key, sources);
			}

			AudioSource source = null;
			// Takes the first source that has stopped; the loop condition ends the search as soon
			// as one is found.
			for (int i = 0; i < sources.Count && source == null; i++)
			{
				if (!sources[i].isPlaying)
					source = sources[i];
			}
			if (source == null)
			{
				// The name carries the list's size before the add, so the sources under one key
				// are numbered from 0.
				source = CreateSource("Source " + instanceIndex + " " + kind + " " + sources.Count);
				sources.Add(source);
			}

			// Set on every hand-out, reused sources included, so a source that last played looped
			// does not loop for a normal or real-time request.
			source.volume = volume;
			source.pitch = pitch;
			source.loop = kind == SourceKind.Looped;
			return source;
		}

		private AudioSource CreateSource(string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = transform;
			AudioSource source = go.AddComponent<AudioSource>();
			return source;
		}

		private static SoundEffectPlayer GetPlayer(SoundEffectPlayer player)
		{
			// Lets actions built without a player fall back to the main one.
			return player != null ? player : SoundEffectPlayer.main;
		}

		/// <summary>
		/// These overloads always use SoundEffectPlayer.main and return the source it plays on.
		/// </summary>
		public AudioSource PlaySound(EffectList effect)
		{
			return SoundEffectPlayer.main.PlaySound(effect);
		}

		public AudioSource PlaySound(EffectList effect, GameObject objectReference)
		{
			return SoundEffectPlayer.main.PlaySound(effect, objectReference);
		}

		public AudioSource PlaySound(EffectList effect, Vector3 position)
		{
			return SoundEffectPlayer.main.PlaySound(effect, position);
		}

		public AudioSource PlaySound(EffectList effect, GameObject objectReference, bool looped)
		{
			return SoundEffectPlayer.main.PlaySound(effect, objectReference, looped);
		}

		/// <summary>
		/// Plays the effect on the main SoundEffectPlayer and runs until the sound ends.
		/// </summary>
		public class PlaySoundAction : Action
		{
			public EffectList effect;
			public GameObject objectReference;
			/// <summary>
			/// Passed to SoundEffectPlayer unchanged; only PlaySoundActionDeprecated sets other
			/// values.
			/// </summary>
			protected float m_startTime = 0f;
			protected float m_endTime = -1f;
			private AudioSource m_source;

			public PlaySoundAction(EffectList effect)
			{
				this.effect = effect;
			}

			public PlaySoundAction(EffectList effect, GameObject objectReference)
			{
				this.effect = effect;
				this.objectReference = objectReference;
			}

			protected override void OnStart()
			{
				// Cleared so that a restarted action plays the sound again instead of checking the
				// source from its last run.
				m_source = null;
			}

			protected override ActionStatus Step()
			{
				// The sound starts on the first Step only; later Steps just poll the source.
				if (m_source == null)
					m_source = SoundEffectPlayer.main.PlaySound(effect, m_startTime, m_endTime, objectReference, Vector3.zero);

				// Started keeps the action running while the source plays, and Stopped ends it.
				return m_source.isPlaying ? ActionStatus.Started : ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// The older form of PlaySoundAction, which can play only part of the sound.
		/// </summary>
		public class PlaySoundActionDeprecated : PlaySoundAction
		{
			public PlaySoundActionDeprecated(EffectList effect) : base(effect)
			{
			}

			/// <summary>
			/// startTime and endTime replace the defaults of 0 and -1 that are otherwise given to
			/// SoundEffectPlayer.
			/// </summary>
			public PlaySoundActionDeprecated(EffectList effect, float startTime, float endTime) : base(effect)
			{
				m_startTime = startTime;
				m_endTime = endTime;
			}
		}

		/// <summary>
		/// Starts the effect and finishes at once, without waiting for the sound.
		/// </summary>
		public class CallPlaySoundAction : Action
		{
			public EffectList effect;
			public GameObject objectReference;
			private SoundEffectPlayer m_soundEffectPlayer;

			public CallPlaySoundAction(EffectList effect)
			{
				this.effect = effect;
			}

			public CallPlaySoundAction(EffectList effect, GameObject objectReference)
			{
				this.effect = effect;
				this.objectReference = objectReference;
			}

			/// <summary>
			/// This is the only constructor that names a player; the others leave it null, so Step
			/// uses SoundEffectPlayer.main.
			/// </summary>
			public CallPlaySoundAction(SoundEffectPlayer soundEffectPlayer, EffectList effect, GameObject objectReference)
			{
				m_soundEffectPlayer = soundEffectPlayer;
				this.effect = effect;
				this.objectReference = objectReference;
			}

			protected override ActionStatus Step()
			{
				// No source is kept, so the action cannot tell when the sound ends.
				GetPlayer(m_soundEffectPlayer).PlaySound(effect, objectReference);
				return ActionStatus.Stopped;
			}
		}
	}
}
