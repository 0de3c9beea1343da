/*
 * Single music player component. It picks random songs by name from three lists, keeps a play
 * history for Previous and Next, and pushes one combined volume and pitch onto the current Song.
 * Volume is (fixed share + gameplay experience × dynamic share) × game volume × user volume ×
 * transition volume. Every factor setter recomputes it, and the nested FloatInterpolation
 * subclasses animate a factor by writing through those setters on each step, seek and finish.
 * Awake registers the instance. Init must run before playback, because it builds the source pools,
 * layer flags and the shared interpolation actions that mute, NextSmooth, SetGameVolume and
 * SetUserVolume reuse. LateUpdate eases pitch toward the time scale, updates layers, and replays
 * or advances when a song ends.
 */
using UnityEngine;
using System.Collections.Generic;
using rewired = Rewired;
using lemon;

namespace flatHeroes
{
    public class MusicManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. The static accessors, including gamePlayExperience, go through Get, so
        /// they need Awake to have run.
        /// </summary>
        static MusicManager ms_instance = null;

        public bool playing;

        /// <summary>
        /// Song names resolved through SongsLibrary. This list is the whole pool in menus and is
        /// merged with versusSongs or wavesSongs during play.
        /// </summary>
        public List<string> allModesSongs = new List<string>();
        public List<string> versusSongs = new List<string>();
        public List<string> wavesSongs = new List<string>();

        /// <summary>
        /// Song that receives volume, pitch and loop changes; null until PlaySong is given a song.
        /// </summary>
        Song m_currentSong;
        /// <summary>
        /// Play history. m_currentIndex points into it, and -1 means the history is empty. PlaySong
        /// appends only when the index sits on the last entry.
        /// </summary>
        List<Song> m_playedSongs = new List<Song>();
        int m_currentIndex = -1;
        /// <summary>
        /// Set by Pause and cleared by Play and PlaySong. While set, LateUpdate does nothing, so a
        /// paused song is not treated as finished.
        /// </summary>
        bool m_paused;
        
        /// <summary>
        /// Label of the pool FindNextSong used last.
        /// </summary>
        public string lastList = string.Empty;

        GameObject m_sourcesParent;
        /// <summary>
        /// Two source pools handed out alternately by GetAudioSources. m_lastSourcesList is 0 for
        /// pool A and 1 for pool B.
        /// </summary>
        List<SoundSource2d> m_layersSourcesA;
        List<SoundSource2d> m_layersSourcesB;
        int m_lastSourcesList;
        /// <summary>
        /// Starting size of each source pool.
        /// </summary>
        const int initialNumLayers = 10;

        bool m_mute;
        /// <summary>
        /// When not empty, Init plays the song with this name right away.
        /// </summary>
        public string forceSong = string.Empty;

        float m_gameVolume = 1.0f; // Game category volume
        float m_userVolume = 0.3f; // Volume set by the user

        /// <summary>
        /// Faded to 0 by NextSmooth and reset to 1 by PlaySong.
        /// </summary>
        float m_transitionVolume = 1.0f;
        /// <summary>
        /// User volume saved when muting and restored when unmuting.
        /// </summary>
        float m_volumePreviousMute = 1f;

        /// <summary>
        /// The fixed and dynamic shares always add up to 1. With the default 0.6, gameplay
        /// experience 0 gives 0.6 of the other factors and experience 1 gives all of them.
        /// </summary>
        public const float defautFixedVolume = 0.6f;
        float m_fixedVolume = defautFixedVolume;
        float m_dynamicVolume = 1f - defautFixedVolume;


        /// <summary>
        /// Pitch actually applied to songs. LateUpdate eases it toward Time.timeScale × m_factor.
        /// </summary>
        float m_pitch = 1f;
        float m_factor = 1f;
        /// <summary>
        /// Last computed product of all volume factors; PlaySong gives it to each new song.
        /// </summary>
        float m_currentVolume;
        public bool followTimeScale = true;
        MusicGameVolumeInterpolation m_gameVolumeInterpolation;
        MusicUserVolumeInterpolation m_userVolumeInterpolation;
        MusicVolumeTransitionInterpolation m_volumeTransitionInterpolation;

        /// <summary>
        /// Built in Init: fade the transition volume, then call Next.
        /// </summary>
        ActionList m_nextSongSmooth;

        // Layers
        bool[] m_layersActive;

        /// <summary>
        /// Copied to each song by PlaySong. When true, LateUpdate replays a finished song instead
        /// of advancing.
        /// </summary>
        bool m_loop;

        public GameExperienceInterpolarion m_gameExperienceInterpolarion;
        /// <summary>
        /// Scales the dynamic share of volume; nothing here clamps it.
        /// </summary>
        float m_gamePlayExperience;

        /// <summary>
        /// Animates the static gamePlayExperience, writing val through its setter after each step,
        /// seek and finish so the volume is recomputed.
        /// </summary>
        public class GameExperienceInterpolarion : FloatInterpolation
        {
            public bool useCurrentValueAsStart;

            public GameExperienceInterpolarion(float start, float end, float time, Ease ease) :
                base(start, end, time, ease)
            {
                this.useCurrentValueAsStart = false;
            }

            /// <summary>
            /// The start value is read in OnStart rather than here, so a reused action always
            /// starts from the current experience.
            /// </summary>
            public GameExperienceInterpolarion(float end, float time, Ease ease) :
                base(0, end, time, ease)
            {
                this.useCurrentValueAsStart = true;
            }

            /// <summary>
            /// Also writes the start value at once, before the first step.
            /// </summary>
            protected override void OnStart()
            {
                if(useCurrentValueAsStart)
                {
                    m_start= gamePlayExperience;
                }

                gamePlayExperience = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                gamePlayExperience = val;
            } 

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                gamePlayExperience = val;

                return status;
            } 

            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                gamePlayExperience = val;

                return status;
            }
        }

        /// <summary>
        /// Same pattern for gameVolume. Its start is always read in OnStart, which lets
        /// SetGameVolume reuse one instance by calling Set and then ExecuteMolon.
        /// </summary>
        public class MusicGameVolumeInterpolation : FloatInterpolation
        {
            public bool useCurrentValueAsStart;

            public MusicGameVolumeInterpolation(float end, float time, Ease ease) : 
            base(0, end, time, ease)
            {
                this.useCurrentValueAsStart = true;
            }

            protected override void OnStart()
            {
                if(useCurrentValueAsStart)
                {
                    m_start= MusicManager.Get().gameVolume;
                }
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                MusicManager.Get().gameVolume = val;
            } 

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                MusicManager.Get().gameVolume = val;

                return status;
            } 
            
            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                MusicManager.Get().gameVolume = val;

                return status;
            }
        }

        /// <summary>
        /// Same pattern for userVolume; used by SetUserVolume and by muting.
        /// </summary>
        public class MusicUserVolumeInterpolation : FloatInterpolation
        {
            public bool useCurrentValueAsStart;

            public MusicUserVolumeInterpolation(float end, float time, Ease ease) : 
            base(0, end, time, ease)
            {
                this.useCurrentValueAsStart = true;
            }

            protected override void OnStart()
            {
                if(useCurrentValueAsStart)
                {
                    m_start= MusicManager.Get().userVolume;
                }
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                MusicManager.Get().userVolume = val;
            } 

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                MusicManager.Get().userVolume = val;

                return status;
            } 

            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                MusicManager.Get().userVolume = val;

                return status;
            }
        }

        /// <summary>
        /// Same pattern for transitionVolume; it is the first step of m_nextSongSmooth.
        /// </summary>
        public class MusicVolumeTransitionInterpolation : FloatInterpolation
        {
            public bool useCurrentValueAsStart;

            public MusicVolumeTransitionInterpolation(float end, float time, Ease ease) : 
            base(0, end, time, ease)
            {
                this.useCurrentValueAsStart = true;
            }

            protected override void OnStart()
            {
                if(useCurrentValueAsStart)
                {
                    m_start= MusicManager.Get().transitionVolume;
                }
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                MusicManager.Get().transitionVolume = val;
            } 

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                MusicManager.Get().transitionVolume = val;

                return status;
            } 

            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                MusicManager.Get().transitionVolume = val;

                return status;
            }
        }

        // PITCH FACTOR INTERPOLATION 
        public class MusicGamePitchFactorInterpolation : FloatInterpolation
        {
            public bool useCurrentValueAsStart;

            /// <summary>
            /// Animates pitchFactor, which LateUpdate multiplies by Time.timeScale to get the
            /// target pitch.
            /// </summary>
            public MusicGamePitchFactorInterpolation(float end, float time, Ease ease) : 
            base(0, end, time, ease)
            {
                this.useCurrentValueAsStart = true;
            }

            protected override void OnStart()
            {
                if(useCurrentValueAsStart)
                {
                    m_start= MusicManager.Get().pitchFactor;
                }
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                MusicManager.Get().pitchFactor = val;
            } 

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                MusicManager.Get().pitchFactor = val;

                return status;
            } 

            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                MusicManager.Get().pitchFactor = val;

                return status;
            }
        }

        public class ResumeMusicAction : Action
        {
            public ResumeMusicAction()
            {}
            
            /// <summary>
            /// Resumes or starts music and fades game volume to 1 over 0.5 s. Returning Stopped
            /// ends the action after one step.
            /// </summary>
            protected override ActionStatus Step()
            {
                MusicManager.Get().Play();
                MusicManager.Get().SetGameVolume(1f,0.5f,Ease.InOutSin);

                return ActionStatus.Stopped;
            } 
        }

        public static Song currentSong
        {
            // Returns null instead of failing when no instance exists.
            get{ return ms_instance == null ? null : Get().m_currentSong; }
        }

        public float gameVolume
        {
            get{ return m_gameVolume; }
            // Every volume setter recomputes the combined volume at once, which is what lets the
            // interpolations take effect on each step.
            set
            {
                m_gameVolume = value;
                OnVolumeChange();
            }
        } 

        public float userVolume
        {
            get{ return m_userVolume; }
            set
            {
                m_userVolume = value;
                OnVolumeChange();
            }
        } 

        public float transitionVolume
        {
            get{ return m_transitionVolume; }
            set
            {
                m_transitionVolume = value;
                OnVolumeChange();
            }
        } 

        public bool mute
        {
            get{ return m_mute;}
            // Goes through OnMuteChange, which fades the user volume rather than setting it.
            set{OnMuteChange(value);}
        }

        public float fixedVolume
        {
            get{ return m_fixedVolume;}
        }

        public float dynamicVolume
        {
            get{ return m_dynamicVolume;}
        }

        public float currentVolume
        {
            get{ return m_currentVolume;}
        }

        public float pitchFactor
        {
            get{ return m_factor;}
            // OnPitchChange pushes m_pitch, not the factor. The new factor reaches the song only
            // through LateUpdate's easing.
            set
            {
                m_factor = value;
                OnPitchChange();
            }
        }

        public bool loop
        {
            get{ return m_loop;}
            // Applies to the current song right away as well as to later ones.
            set
            {
                m_loop = value;

                if(m_currentSong != null)
                {
                    m_currentSong.loop = m_loop;
                }
            } 
        }

        /// <summary>
        /// Needs an instance: when Get returns null, reading or writing this throws.
        /// </summary>
        public static float gamePlayExperience
        {
            get{ return MusicManager.Get().m_gamePlayExperience; }
            set{ MusicManager.Get().SetGamePlayExperience(value); }
        }

        public bool isPlaying
        {
            get{ return currentSong == null ?false : currentSong.isPlaying;}
        }

        public static Song.SpectrumScale currentSpectrumScale
        {
            get{ return currentSong == null ? null : currentSong.spectrumScale;}
        }

        public static MusicManager Get()
        {
            return ms_instance;
        }

        void Awake()
        {
            // Setting experience to 0 also computes the first volume: (0.6 + 0) × 1 × 0.3 × 1 =
            // 0.18.
            ms_instance = this;
            SetGamePlayExperience(0);
        }

        /// <summary>
        /// Call after Awake. The forced song is played last because PlaySong stops
        /// m_nextSongSmooth, which must exist by then.
        /// </summary>
        public void Init()
        {
        	m_sourcesParent = new GameObject("audio sources parent");
        	m_sourcesParent.transform.parent = transform;

            m_layersSourcesA = CreateSourcesBunch(initialNumLayers);
            m_layersSourcesB = CreateSourcesBunch(initialNumLayers);
           
            // One flag per layer type, all cleared by DeactiveAllLayers.
            m_layersActive = new bool[1];
            DeactiveAllLayers();

            // All are created with end value 0. SetGameVolume and SetUserVolume call Set on theirs
            // before each run.
            m_gameExperienceInterpolarion = new GameExperienceInterpolarion(0, 0.4f, Ease.Linear);
            m_gameVolumeInterpolation = new MusicGameVolumeInterpolation(0, 0.5f, Ease.Linear);
            m_userVolumeInterpolation = new MusicUserVolumeInterpolation(0, 0.5f, Ease.Linear);
            m_volumeTransitionInterpolation = new MusicVolumeTransitionInterpolation(0, 0.5f, Ease.OutQuad);
            
            m_nextSongSmooth = new ActionList();
            // Order matters: the volume fades out first, then Next switches the song.
            m_nextSongSmooth.Add(m_volumeTransitionInterpolation);
            m_nextSongSmooth.Add(new DelegateAction(Next));

            m_currentSong = null;

            if (forceSong != string.Empty)
            {
                Song song = SongsLibrary.Get().GetSong(forceSong);
                if(song == null)
                {
                    Debug.LogWarning("Music: Couldn't find force song " + forceSong);
                }
                else
                {
                    PlaySong(song);
                }
            }
        }

        List<SoundSource2d> CreateSourcesBunch(int num)
        {
            List<SoundSource2d> result = new List<SoundSource2d>(num);

            for(int i =0; i< num; i++)
            {
                result.Add(GenerateAudioSource2D());  
            }

            return result;
        }

        SoundSource2d GenerateAudioSource2D()
        {
            SoundSource2d source = SoundSource2d.GenerateObject();
            // In Unity's AudioSource, priority 0 is the most important, so these sources are the
            // last to be dropped when voices run out.
            source.source.priority = 0;
            
            return source;
        }

        // AUDIO SOURCES
        public List<SoundSource2d> GetAudioSources(int minNum)
        {
            // Returns pool A and pool B alternately across calls (A, B, A, …), growing the chosen
            // pool to at least minNum. The live list is returned, so a caller two calls back
            // receives the same list again.
            List<SoundSource2d> result = m_layersSourcesA;

            if(m_lastSourcesList == 1)
            {
                result = m_layersSourcesB;
            }

            m_lastSourcesList = (m_lastSourcesList + 1) % 2;

            // Only sources added here are parented under m_sourcesParent.
            for(int i =result.Count; i< minNum; i++)
            {
                SoundSource2d source = GenerateAudioSource2D();
                source.transform.parent = m_sourcesParent.transform;
                result.Add(source);     
            }

            return result;
        }

        // LAYERS
        public bool[] GetActiveLayers()
        {
            // Returns the live array, so callers see and can change the manager's flags.
            return m_layersActive;
        }

        public void DeactiveAllLayers()
        {
            for(int i =0; i< m_layersActive.Length; i++)
            {
                m_layersActive[i] = false;
                // The current song is told as well, so it matches the cleared flags.
                DeactivateSongLayer((SongLayer.Type)i);
            }
        }

        public void ActivateSongLayerSolo(SongLayer.Type layer)
        {
            for(int i =0; i< 1; i++)
            {
                if((int)layer == i)
                {
                    ActivateSongLayer((SongLayer.Type)i);
                }
                else
                {
                    DeactivateSongLayer((SongLayer.Type)i);
                }
            }
        }

        /// <summary>
        /// Builds a mask from the given layers, then activates the listed ones and deactivates the
        /// rest. Duplicates are harmless, and each layer's value must index into the mask.
        /// </summary>
        public void ActivateSongLayersSolo(SongLayer.Type[] layers)
        {
            bool[] activatedLayers = new bool[1];
            for(int j =0; j< layers.Length;j++)
            {
                activatedLayers[(int)layers[j]] = true;
            }

            for(int i =0; i< activatedLayers.Length; i++)
            {
                if(activatedLayers[i])
                {
                    ActivateSongLayer((SongLayer.Type)i);
                }
                else
                {
                    DeactivateSongLayer((SongLayer.Type)i);
                }
            }
        }

        /// <summary>
        /// The flag is recorded even when the current song is not a SongLayered; only a layered
        /// song is told to switch.
        /// </summary>
        public void ActivateSongLayer(SongLayer.Type layer)
        {
            m_layersActive[(int)layer] = true;

            SongLayered layeredSong = currentSong as SongLayered;
            if(layeredSong != null)
            {
                layeredSong.ActiveLayer(layer);
            }
        }

        public void DeactivateSongLayer(SongLayer.Type layer)
        {
            m_layersActive[(int)layer] = false;

            SongLayered layeredSong = m_currentSong as SongLayered;
            if(layeredSong != null)
            {
                layeredSong.DeactiveLayer(layer);
            }
        }

        //Song lists events
        public void OnRenameSong(string newName,string previousName)
        {
            // Renames every matching entry in all three lists, keeping its position.
            for(int i=0; i<allModesSongs.Count; i++)
            {
                if(allModesSongs[i].Equals(previousName))
                {
                    allModesSongs[i] = newName;
                }
            }
            for(int i=0; i<versusSongs.Count; i++)
            {
                if(versusSongs[i].Equals(previousName))
                {
                     versusSongs[i] = newName;
                }
            }
            for(int i=0; i<wavesSongs.Count; i++)
            {
                if(wavesSongs[i].Equals(previousName))
                {
                    wavesSongs[i] = newName;
                }
            }
        }

        public void OnDeleteSong(string name)
        {
            // Removes every entry with that name from all three lists.
            allModesSongs.RemoveAll(delegate(string songName) 
            {
                return songName.Equals(name);
            });
            versusSongs.RemoveAll(delegate(string songName) 
            {
                return songName.Equals(name);
            });
            wavesSongs.RemoveAll(delegate(string songName) 
            {
                return songName.Equals(name);
            });
        }

        void LateUpdate()
        {
            // With no song, or while paused, pitch, layer and end-of-song handling all stop.
            if(currentSong == null || m_paused)
            {
                return;
            }

            // For example, time scale 0.5 and factor 1 give a target of 0.5. The lerp uses real
            // delta time times the song's follow factor, so the pitch drifts toward the target
            // across frames and slow motion does not slow the easing.
            float wantedPitch = Time.timeScale * pitchFactor;
            if(followTimeScale && currentSong.pitch != wantedPitch)
            {
                m_pitch = Mathf.Lerp(m_pitch,wantedPitch,TimeManager.realDeltaTime*currentSong.pitchFollowFactor);

                OnPitchChange();
            }

            // Fade in & out Layers if is necessary 
            SongLayered layeredSong = m_currentSong as SongLayered;
            if(layeredSong != null)
            {
                layeredSong.CheckLayers();
            }

            // When a song ends: with loop on, PlaySong replays it and raises its repetition count;
            // otherwise Next moves on.
            if(!currentSong.isPlaying)
            {
                if(loop)
                {
                    PlaySong(currentSong);
                }
                else
    	        {
                    Next();
                }
            }

            // Development builds only: the M key toggles mute.
            if(Publishing.Get().build == Publishing.Build.Development)
            {

            if(Input.GetKeyDown(KeyCode.M))
            {
                mute = !mute;
            }
        }
        }

        public void Play()
        {
            // With no current song, a new random one is picked, which may be null if every pool is
            // empty.
            if(currentSong == null)
            {
               PlaySong(FindNextSong());
            }
            else
            {
                if(!currentSong.isPlaying)
                {
                    currentSong.Play();
                    m_paused = false;
                }
            }
        }

        public void Pause()
        {   
            if(currentSong != null)
            {
                currentSong.Pause();
                m_paused = true;
            }
        }

        public void Previous()
        {
            // Does nothing at the first history entry. Otherwise it steps back, and PlaySong
            // leaves the history unchanged because the index is no longer at the end.
            if(m_currentIndex == 0)
            {
                return;
            }

            PlaySong(m_playedSongs[--m_currentIndex]);
        }

        public void Next()
        {
            // At the end of history, a new random song is picked and appended. Otherwise the next
            // recorded song is replayed. For example, with [A, B, C] at index 1 it plays C, and at
            // index 2 it picks at random.
            if(m_currentIndex == m_playedSongs.Count - 1)
            {
                PlaySong(FindNextSong());
            }
            else
            {
                PlaySong(m_playedSongs[++m_currentIndex]);
            }
        }
        
        public void NextSmooth(float time)
        {
            // Only the duration changes; the fade still ends at the value 0 set in Init.
            m_volumeTransitionInterpolation.time = time;
            
            m_nextSongSmooth.ExecuteMolon();
        }

        public void PlaySong(string tittle)
        {
            PlaySong(SongsLibrary.Get().GetSong(tittle));
        }

        /// <summary>
        /// A non-null song cancels any pending smooth transition and restores full transition
        /// volume first, so a fade in progress does not carry into the new song.
        /// </summary>
        public void PlaySong(Song song)
        {
            if(song != null)
            {
                m_nextSongSmooth.Stop();
                transitionVolume = 1f;
                if(m_currentSong==song)
    	        {
    	        	// Replaying the current song counts a repetition instead of adding to the
    	        	// history.
    	        	song.numRepetitionTimes ++;
                }
                else
                {
    	        	song.numRepetitionTimes = 0;
                    if(m_currentIndex == m_playedSongs.Count - 1)
                    {
                        m_playedSongs.Add(song);
                        m_currentIndex++;
                    }
                }

                song.Play();
                // Volume, pitch and loop are applied after Play, using the manager's current
                // values.
                song.volume = m_currentVolume;
                song.pitch = m_pitch;
                song.loop = loop;
                m_paused = false;
            }

            // The old song is stopped only if it differs. A null argument stops the current song
            // and leaves none.
            if(m_currentSong != null && m_currentSong != song)
            {
                m_currentSong.Stop();
            }
            m_currentSong = song;
        }

        public Song FindNextSong()
        {
            // Counts as menu when the game menu action is missing or active, or the intro is
            // active; menus use only allModesSongs.
            bool isInGameMenu = GameMenu.GetAction() == null || GameMenu.GetAction().isActive || Intro.Get().isActive;

            Song searchingSong = null;
            if(isInGameMenu)
            {
                searchingSong = GetRandomSong(allModesSongs);
                lastList = "all modes songs";
            }
            else if(GameMode.current.isCompetitive)
            {
                searchingSong = GetRandomSong(allModesSongs,versusSongs);
                lastList = "versus songs";
            }
            else
            {
                searchingSong = GetRandomSong(allModesSongs,wavesSongs);
                lastList = "waves songs";
            }

            return searchingSong;
        }

        public Song GetRandomSong(List<string> songList)
        {   
            if(songList.Count == 0)
            {
                return null;
            }

            // Starts at a random index and steps forward with wrap-around past entries named like
            // the current song, at most Count times. For example, with [X, Y], current X and start
            // 0, it returns Y. If every entry matches, the current song's name is returned.
            int songIndex =  Random.Range(0,songList.Count);

            for(int  i = 0;
                 i<songList.Count 
                 && (currentSong!= null && songList[songIndex].Equals(currentSong.name));
                 i++, songIndex++,songIndex%=songList.Count)
            {
            }
            SongsLibrary lib = FindObjectOfType<SongsLibrary>();

            return lib.GetSong(songList[songIndex]);
        }

        /// <summary>
        /// Treats A followed by B as one index range. The do-while always advances at least once,
        /// so the pick is (random + 1) mod total. For example, with A = [a1, a2] and B = [b1],
        /// random 1 gives index 2, which is b1. It then skips past the current song's name up to
        /// total times.
        /// </summary>
        public Song GetRandomSong(List<string> songListA, List<string> songListB)
        {
            if(songListA.Count == 0 && songListB.Count == 0)
            {
                return null;
            }

            int totalLenght =  songListA.Count + songListB.Count;
            int songIndex =  Random.Range(0,songListA.Count + songListB.Count);
            int i = 0;
            
            string newSong = null;
            do
            {
                i++;
                songIndex++;
                songIndex%=totalLenght;
                if(songIndex < songListA.Count)
                {
                    newSong = songListA[songIndex];
                }
                else
                {
                    newSong = songListB[songIndex-songListA.Count];
                }
            }while(i<totalLenght 
                    && (currentSong!= null && newSong.Equals(currentSong.name)));
            SongsLibrary lib = FindObjectOfType<SongsLibrary>();
            return lib.GetSong(newSong);
        }
        
        public void SetFixedVolume(float fixedVolume)
        {
            // Clamped to the range 0–1; the dynamic share is the remainder. For example, 0.8
            // leaves 0.2.
            m_fixedVolume = Mathf.Clamp01(fixedVolume);
            m_dynamicVolume = 1f - m_fixedVolume;

            OnVolumeChange();
        }

        public void SetGamePlayExperience(float value)
        {
            m_gamePlayExperience = value;
            OnVolumeChange();
        }

        void OnVolumeChange()
        {
            // With fixed 0.6, dynamic 0.4, experience 0.5, game 1, user 0.3 and transition 1: (0.6
            // + 0.2) × 0.3 = 0.24.
            m_currentVolume = (m_fixedVolume + m_gamePlayExperience * m_dynamicVolume) * m_gameVolume * m_userVolume * m_transitionVolume;

            if(currentSong != null)
            {
                currentSong.volume = m_currentVolume;
            }
        }
         
         void OnMuteChange(bool mute)
         {
             // Repeating the current state does nothing, so a second mute cannot overwrite the
             // saved volume with 0.
             if(mute == m_mute )
             {
                return;
             }

             if(mute)
             {
                // The flag flips at once, while the user volume fades to 0 over 0.35 s.
                m_mute = true;
            
                m_volumePreviousMute = userVolume;
                
                SetUserVolume(0, 0.35f, Ease.OutQuad);

             }
             else
             {
                m_mute = false;
                 
                 SetUserVolume(m_volumePreviousMute, 0.35f, Ease.OutQuad);
             }
         }

         void OnPitchChange()
         {
            if(currentSong != null)
            {
                currentSong.pitch = m_pitch;
            }
         }

        public void SetGameExperience(float end = 0f, float time = 0.4f, Ease ease = Ease.InQuad) 
        {
            // Runs the shared experience action as currently configured. Init builds it to move
            // from the current value to 0 over 0.4 s, linearly.
            m_gameExperienceInterpolarion.ExecuteMolon();
        }

        public void SetGameVolume(float end, float time, Ease ease) 
        {
            // Set overwrites end, time and ease on the single shared action, and its OnStart reads
            // the current game volume as the start.
            m_gameVolumeInterpolation.Set(end,time,ease);
            m_gameVolumeInterpolation.ExecuteMolon();
        }

        public void SetUserVolume(float end, float time, Ease ease) 
        {
            m_userVolumeInterpolation.Set(end,time,ease);
            m_userVolumeInterpolation.ExecuteMolon();
        }       

        public bool IsCurrentSongInAnyList()
        {
            return IsSongInAnyList(m_currentSong);
        }

        /// <summary>
        /// Matches by name across all three lists.
        /// </summary>
        public bool IsSongInAnyList(Song song)
        {
            bool isInAnyList = IsSongInList(song,allModesSongs);
            isInAnyList |= IsSongInList(song,versusSongs);
            isInAnyList |= IsSongInList(song,wavesSongs);

            return isInAnyList;
        }

        public bool IsSongInList(Song song, List<string> songList)
        {
            // Find returns null when nothing matches. The delegate reads song.name, so song must
            // not be null unless the list is empty.
            return songList.Find(delegate(string songName){
                return songName.Equals(song.name); } ) == null ? false : true;
        }

    }
}
