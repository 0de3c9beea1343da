/*
 * Runs a pooled trap enemy that spawns on the nearest player, shrinks a square frame with bars
 * around them, and holds them until they attack, after which it shatters. Init builds the frame
 * (SquareLines), the bar quads, one TriangleSplitter per frame side and a slow-motion list, and
 * Reset restores them for reuse. DoUpdate runs Appearing → Jailed → Dying, and all animation goes
 * through m_actionAnimation. While jailed, the player's own movement is frozen and replaced with a
 * small drift plus shake, and a control hint appears after m_hintApearTime seconds. The jail ends
 * only through the player's attack or death, never through Die.
 */
using UnityEngine;
using lemon;

namespace flatHeroes {
    public class Jail : Enemy {
        #region Fields
        
        /// <summary>
        /// m_jailTime is the length of the closing animation; the frame scales from m_initSize down
        /// to m_finalSize. m_jailedTime counts only time held after the animation ends and is
        /// compared against m_hintApearTime.
        /// </summary>
        float   
                m_jailTime      = 1.5f,
                m_initSize      = 1f,
                m_finalSize     = 0.35f,
                m_jailedTime,
                m_hintApearTime = 10f,
                m_barsWidth     = 0.04f;

        int     m_numBars;

        SquareLines     m_squareLines;
        PlayerStats     m_targetPlayer;
        TriangleSplitter[]
                        m_squareLinesSplitters;
        /// <summary>
        /// Sized from m_numBars when Init runs.
        /// </summary>
        Quadrilateral[] m_quadBars;
        LemonObject     m_intputHintIcon;

        ActionList  m_actionAnimation    = new ActionList(), 
                    m_slowMo;

        /// <summary>
        /// One shake action reused for every nudge; Set reconfigures it each time it restarts.
        /// </summary>
        ShakeVector3Action  m_playerFeedbackAction = new ShakeVector3Action(0, Vector2.zero, Vector2.zero);

        enum State {
            Appearing,
            Jailed,
            Dying
        }

        State m_currentState;

        #endregion

        public override void Init() {
            Shader shader = Shader.Find("Transparent/Diffuse");

            // Load square lines and instantiate Jail
            SquareLines input = Resources.Load("squareLines", typeof(SquareLines)) as SquareLines;
            m_squareLines = Instantiate<SquareLines>(input);
            m_squareLines.name = "jail";
            m_squareLines.thickness = 0.2f;
            m_squareLines.generateTime = 0;
            m_squareLines.Init();
            // Shows the frame at once instead of animating it in.
            m_squareLines.ShowInmediate().ExecuteNow();
            m_squareLines.transform.parent = transform;

            m_quadBars = new Quadrilateral[m_numBars];
            for(int i = 0; i < m_quadBars.Length; ++ i) {
                m_quadBars[i] = Quadrilateral.GenerateGameObject();
                m_quadBars[i].name = "jail quadBar";
                m_quadBars[i].transform.parent = transform;
                m_quadBars[i].transform.localPosition = Vector3.zero;
                m_quadBars[i].transform.localRotation = Quaternion.identity;
                m_quadBars[i].GetComponent<Renderer>().material.shader = shader;
            }

            GameObject[] splitterSides = m_squareLines.sides;
            Renderer[] splitterSidesRenderer = m_squareLines.sideRenderers;
            int sidesC = splitterSides.Length;
            m_squareLinesSplitters = new TriangleSplitter[sidesC];
            for(int i = 0; i < sidesC; ++ i) {
                Renderer renderer = splitterSidesRenderer[i];
                m_squareLinesSplitters[i] = renderer.gameObject.AddComponent<TriangleSplitter>();
                m_squareLinesSplitters[i].Init(renderer.gameObject, 1, 2);
                m_squareLinesSplitters[i].parent.transform.parent = renderer.transform;
                // The chunk pieces stay inactive until the death animation switches them on.
                m_squareLinesSplitters[i].parent.SetActive(false);
            }

            // Built once and executed again on every death.
            m_slowMo = new ActionList();
            m_slowMo.Add(new SetMinTimeAction(this, 0.18f));
            m_slowMo.Add(new WaitAction(0.08f));
            m_slowMo.Add(new FinishMinTimeAction(this));

            base.Init();
        }

        public override void Reset() {
            base.Reset();

            m_currentState = State.Appearing;

            m_jailedTime = 0;

            if(m_quadBars != null) {
                for(int i = 0; i < m_quadBars.Length; ++ i) {
                    m_quadBars[i].SetShapeSquare();
                    m_quadBars[i].AddOffset(Vector3.up);
                    m_quadBars[i].transform.localScale = new Vector3(m_barsWidth, 0.0001f, 0.0001f);
                    // Spaces the bars evenly across the final frame width and places them on its
                    // bottom edge. With a width of 0.35 and 3 bars, the x positions are -0.0875, 0
                    // and 0.0875 at y -0.175. The near-zero scale hides them until Appearing grows
                    // them.
                    m_quadBars[i].transform.localPosition = new Vector3(-m_finalSize * 0.5f + (m_finalSize * ((float)(i + 1) / (m_quadBars.Length + 1))) , -m_finalSize * 0.5f, -0.02f);
                }
            }

            if(m_squareLines != null) {
                Color color = StyleManager.Get().GetEnemyColour();
                // Zero alpha lets Appearing fade the frame in from transparent.
                color = new Color(color.r, color.g, color.b, 0);

                SetColor(color);

                m_squareLines.transform.localPosition = Vector3.zero;
                m_squareLines.transform.localScale = Vector3.one * m_initSize;

                for(int i = 0; i < m_squareLinesSplitters.Length; ++ i) {
                    // Undoes the death animation: rebuilds the splitters, hides their chunks and
                    // shows the solid sides again.
                    m_squareLinesSplitters[i].Reconstruct();
                    m_squareLinesSplitters[i].parent.SetActive(false);
                    m_squareLines.sideRenderers[i].enabled = true;
                }
            }

            m_actionAnimation.Stop();
            m_playerFeedbackAction.Stop();
        }

        public override bool OnSpawn(float spawnedWithDelay) {
            // Ensure 1 player
            m_targetPlayer = FindClosestPlayer();

            // No spawn happens when FindClosestPlayer finds no player.
            if(m_targetPlayer == null) return false;

            // Set color
            if(m_squareLines != null) {
                Color color = StyleManager.Get().GetEnemyColour();
                color = new Color(color.r, color.g, color.b, 0);
                SetColor(color);
            }

            // The jail appears centred on its target player.
            transform.position = m_targetPlayer.transform.position;

            return base.OnSpawn(spawnedWithDelay);
        }

        public override void Freeze() {
            // ensure no animations are running
            m_actionAnimation.Stop();
            m_playerFeedbackAction.Stop();

            base.Freeze();
        }

        protected override Action GetAppearSoundAction() { return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.JailAppear, gameObject); }

        public void DoUpdate() {
            BasicUpdate();

            // Also skipped while frozen, or before Init has built the frame.
            if(m_hideAction.IsActive() || m_fronzen || m_squareLines == null) return;

            // If the player dies at any point, the jail breaks without hiding the hint; Remove
            // hides it later.
            if(!m_targetPlayer.IsAlive() && m_currentState != State.Dying) {
                DoDieAnimation(false);
                m_currentState = State.Dying;
            }

            switch(m_currentState) {
                // Runs for one frame only: it queues the whole closing sequence and switches to
                // Jailed, which waits for it. First the frame shrinks from 1 to 0.42, turns 180°
                // and fades in over 1.5 s, with the trap sound at 1.35 s. Then the bars grow after
                // 0.1 s while the frame settles to 0.35 over 0.2 s.
                case State.Appearing: {

                    m_actionAnimation.Stop();
                    m_actionAnimation.Clear();

                    ActionParallelList parallel = new ActionParallelList();

                    parallel.Add(new ScaleInterpolation(m_squareLines.transform, Vector3.one * m_initSize, Vector3.one * m_finalSize * 1.2f, m_jailTime, Ease.OutCirc));
                    parallel.Add(new RotationInterpolationEuler(m_squareLines.transform, Vector3.forward * 180f, m_jailTime, Ease.OutCirc));
                    parallel.Add(new LemonObject.ColorAlphaObjectInterpolation(m_squareLines, 0, 1, m_jailTime, Ease.OutCirc));
                    parallel.AddWithDelay(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.JailTrap, gameObject), m_jailTime * 0.9f);
                    m_actionAnimation.Add(parallel);

                    ActionParallelList parallel2 = new ActionParallelList();

                    for(int i = 0; i < m_quadBars.Length; ++ i) {
                        parallel2.AddWithDelay(new ScaleInterpolation(m_quadBars[i].transform, new Vector3(m_barsWidth, m_finalSize * 0.5f, 0.01f), 0.2f, Ease.Explosion), 0.1f);
                    }

                    parallel2.Add(new ScaleInterpolation(m_squareLines.transform, Vector3.one * m_finalSize * 1.3f, Vector3.one * m_finalSize, 0.2f, Ease.InBackSuperLight));
                    m_actionAnimation.Add(parallel2);

                    m_actionAnimation.Execute();

                    m_currentState = State.Jailed;

                    m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.JailReduce, gameObject);

                    break;
                }
                case State.Jailed: {
                    // While the closing animation runs, the jail follows the player; once it is
                    // done, the player is held by the jail instead.
                    if(!m_actionAnimation.isActive) {
                        m_jailedTime += Time.deltaTime;

                        // The lerp factor is deltaTime × 20, so at 60 fps the player closes about
                        // a third of the gap each frame; Unity clamps the factor to 1 on slow
                        // frames.
                        m_targetPlayer.transform.position = Vector3.Lerp(m_targetPlayer.transform.position, transform.position, Time.deltaTime * 20);

                        if(!m_targetPlayer.c_playerMovement.IsFrozen()) m_targetPlayer.c_playerMovement.Freeze();

                        // Move player
                        Vector3 movDir = m_targetPlayer.c_playerMovement.GetMovementDirection();
                        // Input still drifts the player slowly, at 0.2 units per second per unit
                        // of input direction.
                        m_targetPlayer.transform.position += movDir * Time.deltaTime * 0.2f;
                        
                        // Restarts the shake along the input direction when it finishes, and adds
                        // its offset while it runs, so pushing against the bars shows feedback.
                        if(!m_playerFeedbackAction.isActive) {
                            m_playerFeedbackAction.Set(0.1f, movDir, movDir * 0.01f);
                            m_playerFeedbackAction.Execute();
                        } else m_targetPlayer.transform.position += m_playerFeedbackAction.GetShake();
                        
                        // The hint is created only once, since a non-null icon blocks this branch.
                        // Controller types other than the two below get no hint.
                        if(m_jailedTime > m_hintApearTime && m_intputHintIcon == null) {
                            MenuInput.ControllerType controllerType = m_targetPlayer.c_playerController.type;

                            if(controllerType == MenuInput.ControllerType.MouseKeyboard) {
                                lemon.flat.MouseIcon icon = lemon.flat.MouseIcon.GenerateGameObject();
                                icon.Init();
                                icon.color = StyleManager.currentPalette.special;
                                icon.transform.SetParentAndReset(transform);
                                icon.transform.localPosition = new Vector3(0.43f, 0.15f, -0.01f);
                                icon.transform.localScale = new Vector3(0.4f, 0.4f, 0.1f);
                                icon.Show().Execute();
                                new DelayedAction(icon.PressLeftButtonAction(), 0.6f).Execute();
                                m_intputHintIcon = icon;
                            } else if(controllerType == MenuInput.ControllerType.GamePad) {
                                lemon.flat.ButtonIcon icon = lemon.flat.ButtonIcon.Get(GamePad.XboxButton.X, "null");
                                icon.mode = lemon.flat.ButtonIcon.Mode.Icon;
                                icon.color = StyleManager.currentPalette.special;
                                icon.transform.SetParentAndReset(transform);
                                icon.transform.localPosition = new Vector3(0.43f, 0.22f, -0.01f);
                                icon.transform.localScale = new Vector3(0.14f, 0.14f, 0.1f);
                                icon.SetSymbol(InterfaceManager.Get().iconSetIndex, true);
                                icon.Show().Execute();
                                m_intputHintIcon = icon;
                            }
                        }
                    } else {
                        transform.position = m_targetPlayer.transform.position;
                    }

                    // Check player attack
                    if(m_targetPlayer.c_attackCircle.IsAttacking()) {
                        m_targetPlayer.c_playerMovement.ResetDash();
                        DoDieAnimation(true);      
                        m_currentState = State.Dying;
                        m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.JailBreak, gameObject);
                    }

                    break;
                }
                case State.Dying: {
                    // Waits for the shatter to finish, then dies with no killer through base.Die,
                    // because Die is empty.
                    if(!m_actionAnimation.isActive) {
                        m_playerFeedbackAction.Stop();
                        base.Die(null, -1, DieCause.Unknown);
                        Remove();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Unfreezes the player, then for each side shows its chunks, hides the solid side, and
        /// shrinks and scatters the chunks from the centre before hiding them again. The bars fade
        /// out over 0.15 s. Slow motion always plays; sloMo only decides whether the hint is hidden
        /// now.
        /// </summary>
        void DoDieAnimation(bool sloMo) {
            m_targetPlayer.c_playerMovement.UnFreeze();

            m_actionAnimation.Stop();
            m_actionAnimation.Clear();

            ActionParallelList parallel = new ActionParallelList();

            for(int i = 0;  i < m_squareLinesSplitters.Length; ++ i) {
                ChunksExplodeOriginAction chunksExplode = new ChunksExplodeOriginAction(m_squareLinesSplitters[i], transform.position, 5f);
                ActionParallelList a = new ActionParallelList();

                a.Add(m_squareLinesSplitters[i].GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), 0f, 0, 0.5f, 0.6f, Ease.InCubic));
                a.Add(chunksExplode);

                ActionList s = new ActionList();

                s.Add(new ActivateGameObject(m_squareLinesSplitters[i].parent, true));
                s.Add(new ActivateRenderer(m_squareLines.sideRenderers[i], false));
                s.Add(a);
                s.Add(new ActivateGameObject(m_squareLinesSplitters[i].parent, false));

                parallel.Add(s);
            }

            for(int i = 0; i < m_quadBars.Length; ++ i) {
                parallel.Add(new LemonObject.ColorAlphaObjectInterpolation(m_quadBars[i], 0.0f, 0.15f, Ease.InOutSin));
            }

            m_slowMo.Execute();

            if(sloMo) HideHint();

            m_actionAnimation.Add(parallel);

            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Can be called more than once, because it always clears the reference.
        /// </summary>
        public void HideHint()
        {
            if(m_intputHintIcon != null)
            {
                new HideAndDestroyAction(m_intputHintIcon).Execute();
            }

            m_intputHintIcon = null;
        }

        /// <summary>
        /// Empty, so outside attacks cannot destroy the jail.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause) {
        }

        public override void SetColor(Color color) {
            // Before Init there is nothing to colour, so even the base colour is left unchanged.
            if(m_squareLines == null) return;

            base.SetColor(color);
            m_squareLines.color = color;
            for(int i = 0; i < m_quadBars.Length; ++ i) {
                m_quadBars[i].color = color;
            }
        }

        /// <summary>
        /// Hides any hint still shown and returns the instance to its pool.
        /// </summary>
        public override void Remove() {
            base.Remove();

            HideHint();

            InstancePoolManager<Jail>.Get().AddInstanceToPool(this);
        }
    }
}
