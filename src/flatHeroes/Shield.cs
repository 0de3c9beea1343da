/*
 * Builds a player's shield visual and drives it through reusable action lists. Init makes a node
 * under the owner holding either four quads (V0) or one rounded ring (V1), then fills the lists;
 * GenerateActionsBase must run before GenerateActions because the latter appends to lists the
 * former creates. Show() gives a condition that runs the show sequence unless mode is NoShield.
 * That sequence ends in a DisapearCondition which runs the hide list for AutoHide or a pending
 * HideAndMantain. The mode field is shared state, read and rewritten by Hide and both nested
 * conditions.
 */
using UnityEngine;

using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class Shield : MonoBehaviour
	{
		public enum Mode
		{
			NoShield,
			AutoHide,
			Mantain,
			HideAndMantain
		}
		
    	public enum Version
		{
			V0,
			V1
		}

		/// <summary>
		/// True while the hide sequence (wait, flip, disable) is running.
		/// </summary>
		public bool hidding { get{ return m_hide.isActive; } }

		private PlayerStats m_owner;
		private GameObject m_mainNode;
		private GameObject m_quadPrefab;
		private GameObject[] m_sides;
		private Renderer[] m_renderers;
		private RoundedQuad m_roundedQuad;
		private ShowCondition m_show;
		private ActionList m_showAction;
		private ActionList m_unshow;
		private ActionList m_hide;
		private ActionList m_avoidDamage;
		private Component m_lastWeapon;
		private ColorMaterialInterpolation[] m_colorResponse;
		private	ColorMaterialInterpolation[] m_colorCalmDown;
		private LemonObject.ColorObjectInterpolation m_colorCalmDownRounded;
		private Renderer m_rendererVisibilityCheck;

        /// <summary>
        /// Ring width added to the 1-unit inner size; V1's outer square is 1 + 0.14 = 1.14.
        /// </summary>
        private float thickness = 0.14f;
        private float generateTime = 0.3f;
        public float restTime = 0.2f;
        public float exitTime = 0.3f;
        public float reflectTime = 0.4f;
        public Color responseColor = new Color(0f, 1f, 1f, 0f);
        public Version version = Shield.Version.V1;
        public Mode mode = Mode.AutoHide;
	

		
		/// <summary>
		/// Must run before any other member, since every other method uses fields created here;
		/// version must be chosen beforehand because Init and GenerateActions both branch on it.
		/// </summary>
		public void Init(PlayerStats player)
		{
			m_owner = player;

            m_quadPrefab = Resources.Load("PivotedQuad", typeof(GameObject)) as GameObject;
			
			m_mainNode = new GameObject("shield_mainNode");
			// Parenting to the owner makes the shield follow the player.
			m_mainNode.transform.parent = m_owner.transform;
			m_mainNode.transform.localPosition = Vector3.zero;
			m_mainNode.transform.localScale = Vector3.one;
			m_mainNode.transform.rotation = Quaternion.identity;

            switch (version)
            {
                case Shield.Version.V0:
                {
		            m_sides = new GameObject[4];
		            m_renderers = new Renderer[4];
		            m_colorResponse = new ColorMaterialInterpolation[4];
		            m_colorCalmDown = new ColorMaterialInterpolation[4];
		            
		            for (int i = 0; i < 4; i++) {
						m_sides [i] = GameObject.Instantiate (m_quadPrefab);
						m_renderers [i] = m_sides [i].GetComponentInChildren<Renderer> ();
						m_sides [i].transform.parent = m_mainNode.transform;
					}
	            }
                    break;
                case Shield.Version.V1:
                {
					m_roundedQuad = RoundedQuad.GenerateGameObject();
					m_roundedQuad.inWidth = 1f;
					m_roundedQuad.inHeight = m_roundedQuad.inWidth;
					m_roundedQuad.outWidth = m_roundedQuad.inWidth + this.thickness;
					m_roundedQuad.outHeight = m_roundedQuad.outWidth;
					m_roundedQuad.inCornerRadius = StyleManager.Get().playerRoundness;
					m_roundedQuad.inCornerRadius = StyleManager.Get().playerRoundness;
					m_roundedQuad.MakeOutsideRadiusRelativeToInside();
					m_roundedQuad.material.shader = ShaderUtils.diffuse;
					// The ring starts at -2π; the show sequence interpolates this to 0 so the ring
					// draws in.
					m_roundedQuad.space = -MathUtils.twoPIf;
					m_roundedQuad.color = StyleManager.currentPalette.special;
					m_roundedQuad.Init();
					m_roundedQuad.transform.SetParentAndReset(m_mainNode.transform);
	                }
                break;
            }
		
			// Cleared so the first TakeDamage always counts as a new weapon.
			m_lastWeapon = null;

			GenerateActionsBase();
			GenerateActions();
		}

		/// <summary>
		/// Calling GenerateActions a second time without this in between would append a second set
		/// of steps to the same lists.
		/// </summary>
		public void GenerateActionsBase()
		{
			m_showAction = new ActionList();
			m_showAction.name = "shield: show core";
			
			m_show					= new ShowCondition(this, m_showAction);
			m_show.name				= "shield: show";

			// Unshow rewinds the show core starting from its current time, so a show that is cut
			// short reverses from where it stopped.
			RewindAction showReverse 	= new RewindAction(m_showAction, -0.4f);
			showReverse.startTime		= 0f;
			showReverse.useCurrrentActionTimeAsStart = true;
			showReverse.name			= "shield: unshow";
			m_unshow					= new ActionList();
			m_unshow.Add(showReverse);

			m_hide = new ActionList();
			m_hide.name = "shield: hide";

			m_avoidDamage = new ActionList();
			m_avoidDamage.name = "shield: avoid damage";
		}

		public void GenerateActions()
		{
            switch (version)
            {
                case Shield.Version.V0:
                    {
                        // V0 sides are 0.14 wide and grow to 1.14 long; each grows over
                        // generateTime * 0.25 = 0.075 s.
                        float initialThickness = 1f + thickness;
                        Vector3 sideThickness = new Vector3(thickness, 0f, 1f);
                        Vector3 sideFull = new Vector3(thickness, initialThickness, 1f);
                        float phaseTime = generateTime * 0.25f;

                        Color color = StyleManager.Get().GetSpecialColor();

                        ActionParallelList deployOuterQuads = new ActionParallelList();
                        m_showAction.Add(deployOuterQuads);
                        {
                            deployOuterQuads.Add(new SetRotationAction(m_mainNode.transform, Quaternion.identity, true));
                            // 0.57 puts each side's centre just outside the unit square; combined
                            // with the 0.5 offsets and rotations of 0, -90, 180 and -270 degrees,
                            // the four sides chain around it.
                            float deployDistance = (1f + thickness) * 0.5f;
                            float z = -0.02f;
                            float dispacement = 0.5f;
                            deployOuterQuads.Add(new SetPositionAction(m_sides[0].gameObject.transform, new Vector3(-deployDistance, -dispacement, z), true));
                            deployOuterQuads.Add(new SetPositionAction(m_sides[1].gameObject.transform, new Vector3(-dispacement, deployDistance, z), true));
                            deployOuterQuads.Add(new SetPositionAction(m_sides[2].gameObject.transform, new Vector3(deployDistance, dispacement, z), true));
                            deployOuterQuads.Add(new SetPositionAction(m_sides[3].gameObject.transform, new Vector3(dispacement, -deployDistance, z), true));
                            deployOuterQuads.Add(new SetRotationAction(m_sides[1].gameObject.transform, new Vector3(0f, 0f, -90f), true));
                            deployOuterQuads.Add(new SetRotationAction(m_sides[2].gameObject.transform, new Vector3(0f, 0f, 180f), true));
                            deployOuterQuads.Add(new SetRotationAction(m_sides[3].gameObject.transform, new Vector3(0f, 0f, -270f), true));


                        }

                        m_showAction.Add(new ActivateRenderer(m_mainNode.gameObject, true, true));
                        m_showAction.Add(new SoundLibrary.PlaySoundActionDeprecated(SoundLibrary.EffectList.ShieldShow));

                        for (int i = 0; i < 4; i++)
                        {
                            GameObject obj = m_sides[i];
                            deployOuterQuads.Add(new SetScaleAction(obj.gameObject.transform, sideThickness));
                            // Transforms are set here as well, so the sides start collapsed even
                            // before the show sequence first runs.
                            obj.transform.localRotation = Quaternion.identity;
                            obj.transform.localPosition = Vector3.zero;
                            obj.transform.localScale = sideThickness;

                            ScaleInterpolation scaleGeneration = new ScaleInterpolation(obj.transform, sideFull, phaseTime, Ease.InSin);
                            m_showAction.Add(scaleGeneration);

                            m_renderers[i].material.color = color;
                        }

                        // IsActive reads the enabled flag of this first side's renderer.
                        m_rendererVisibilityCheck = m_renderers[0];

                        // Axis and sign are drawn once, when the actions are built, so every hide
                        // of this shield flips the same way (±90 degrees about x or y).
                        Vector3 axys = Vector3.right;
                        if (Random.Range(0, 2) == 0)
                        {
                            axys = Vector3.up;
                        }
                        float angle = 90f * Utils.BoolToSign(Random.Range(0, 2) == 0);
                        RotationInterpolation hide = new RotationInterpolation(m_mainNode.transform, axys * angle, exitTime, Ease.Linear);

                        // Hide order: wait restTime (0.2 s), rotate over exitTime (0.3 s), then
                        // disable renderers and flatten each side to scale (1,0,0).
                        m_hide.Add(new WaitAction(restTime));
                        m_hide.Add(hide);
                        ActionParallelList scaleHide = new ActionParallelList();
                        m_hide.Add(scaleHide);
                        scaleHide.Add(new ActivateRenderer(m_mainNode.gameObject, false, true));

                        // Ends the show sequence: it hides at once for AutoHide, keeps the shield
                        // for Mantain, and hides once for HideAndMantain.
                        m_showAction.Add(new DisapearCondition(this, m_hide, Action.dummy));

                        ActionParallelList response = new ActionParallelList();
                        ActionParallelList calmDown = new ActionParallelList();
                        for (int i = 0; i < m_sides.Length; i++)
                        {
                            GameObject obj = m_sides[i];
                            Material mat = m_renderers[i].material;
                            
                            // The flash goes to responseColor in 0.3 * reflectTime = 0.12 s and
                            // then back in 0.28 s. Both start from the current colour, so a
                            // restarted flash continues from the present tint.
                            m_colorResponse[i] = new ColorMaterialInterpolation(mat, responseColor, reflectTime * 0.3f, Ease.OutQuad);
                            m_colorResponse[i].useCurrentValueAsStart = true;
                            response.Add(m_colorResponse[i]);

                            m_colorCalmDown[i] = new ColorMaterialInterpolation(mat, responseColor, color, reflectTime * 0.7f, Ease.OutQuad);
                            m_colorCalmDown[i].useCurrentValueAsStart = true;
                            calmDown.Add(m_colorCalmDown[i]);

                            scaleHide.Add(new SetScaleAction(obj.transform, Vector3.right));
                        }

                        m_avoidDamage.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.ShieldAbsorbAttack));
                        m_avoidDamage.Add(response);
                        m_avoidDamage.Add(calmDown);
                    }
                    break;
                case Shield.Version.V1:
                    {
						m_rendererVisibilityCheck = m_roundedQuad.GetComponent<Renderer>();

                        // One setToDeploy instance is shared by the show, hide and unshow lists.
                        // It puts rotation and space back to their starting values, so the next
                        // show begins from the hidden state.
                        ActionParallelList setToDeploy = new ActionParallelList();
                        setToDeploy.Add(new SetRotationAction (m_roundedQuad.transform, Quaternion.identity, true));
						setToDeploy.Add(new RoundedQuad.SetSpace(m_roundedQuad, -MathUtils.twoPIf));
                        ActionParallelList start = new ActionParallelList();
                        start.Add(setToDeploy);
                        start.Add(new ActivateRenderer(m_rendererVisibilityCheck, true));
                        start.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.ShieldShow, gameObject));
						// Draws the ring from space -2π to 0 over generateTime (0.3 s).
						start.Add(new RoundedQuad.SpaceInterpolation(m_roundedQuad, -MathUtils.twoPIf, 0f, generateTime, Ease.OutCubic));
						m_roundedQuad.color = StyleManager.currentPalette.special;
                        m_showAction.Add(start);

                        Vector3 axys = Vector3.right;
                        if (Random.Range(0, 2) == 0)
                        {
                            axys = Vector3.up;
                        }
                        float angle = 90f * Utils.BoolToSign(Random.Range(0, 2) == 0);
						RotationInterpolation hide = new RotationInterpolation(m_roundedQuad.transform, axys * angle, exitTime, Ease.Linear);

                        m_hide.Add(new WaitAction(restTime));
                        m_hide.Add(hide);
						m_hide.Add(new ActivateRenderer(m_rendererVisibilityCheck, false));
						m_hide.Add(setToDeploy);
                        
                        m_showAction.Add(new DisapearCondition(this, m_hide, Action.dummy));

						// After the rewind, unshow also resets the ring and turns its renderer
						// off.
						m_unshow.Add(setToDeploy);
                        m_unshow.Add(new ActivateRenderer(m_rendererVisibilityCheck, false));


						// V1 flash: the ring tints to the palette's Enemy colour, then back to
						// Special, each over 0.12 s.
						m_colorCalmDownRounded = new StyleManager.ColorFHObjectInterpolation(m_roundedQuad, Palette.ColorType.Special, reflectTime * 0.3f, Ease.OutQuad);

                        m_avoidDamage.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.ShieldAbsorbAttack, gameObject));
						m_avoidDamage.Add(new StyleManager.ColorFHObjectInterpolation(m_roundedQuad, Palette.ColorType.Enemy, reflectTime * 0.3f, Ease.OutQuad));
						m_avoidDamage.Add(m_colorCalmDownRounded);
                    }
                    break;
            }
		}

		/// <summary>
		/// While the flash runs, hits from the same weapon do not restart it; a different weapon
		/// restarts it. The weapon is recorded in every case, so hits by A, A, B give one start and
		/// one restart.
		/// </summary>
		public void TakeDamage(Component weapon)
		{
			if (m_avoidDamage.IsActive())
			{
				if (weapon != m_lastWeapon)
				{
					//Molon means START AGAIN. Because the weapon is diff 
					m_avoidDamage.ExecuteMolon();
				}
			}
			else
			{
				m_avoidDamage.Execute();
			}
			m_lastWeapon = weapon;
		}

		/// <summary>
		/// Acts only in Mantain mode, where hiding is manual; AutoHide and HideAndMantain hide
		/// through DisapearCondition.
		/// </summary>
		public void Hide()
		{
			if (mode == Mode.Mantain)
			{
				if (m_owner.IsAlive())
				{
					// Skips when the shield is not visible or a hide is already running, so hide
					// is never started twice.
					if (IsActive() && ! m_hide.isActive)
					{
						m_hide.Execute();
					}
				}
				else
				{
					// The next show then hides once and falls back to Mantain.
					mode = Mode.HideAndMantain;
					// The player is Dead or Dying :/ no more shield for now
				}
			}
		}

		/// <summary>
		/// Returns the same action instance on each call; the caller executes it.
		/// </summary>
		public Action Show()
		{
			return m_show;
		}
		
		public Action UnShow ()
		{
			return m_unshow;
		}

		/// <summary>
		/// Needs GenerateActions to have set the visibility renderer.
		/// </summary>
		public bool IsActive()
		{
			return m_rendererVisibilityCheck.GetComponent<Renderer>().enabled && mode != Mode.NoShield;
		}

		/// <summary>
		/// Stops only the show and flash lists; hide and unshow keep running if active.
		/// </summary>
		public void Restart()
		{
			m_showAction.Stop();
			m_avoidDamage.Stop();
		}

		public void Freeze()
		{
			m_showAction.Pause();
			m_avoidDamage.Pause();
		}

		public void UnFreeze()
		{
			m_showAction.Resume();
			m_avoidDamage.Resume();
		}

		/// <summary>
		/// For V0, later flashes settle on the new colour, and the current material colour changes
		/// at once.
		/// </summary>
		public void SetColor(Color color)
		{
            switch (version)
            {
                case Shield.Version.V0:
                    {
                        for (int i = 0; i < m_sides.Length; i++)
                        {
                            m_colorCalmDown[i].Set(responseColor, color, reflectTime * 0.7f, Ease.OutQuad);
                        }
                        foreach (GameObject obj in m_sides)
                        {
                            Renderer renderer = obj.GetComponentInChildren(typeof(Renderer)) as Renderer;
                            if (renderer != null)
                                renderer.material.color = color;
                        }
                    }
                    break;
                case Shield.Version.V1:
                    {
                    	m_roundedQuad.color = color;
                    }
                    break;
            }
		}

		/// <summary>
		/// Runs the show action only when mode is not NoShield; otherwise it runs the dummy.
		/// </summary>
		public class ShowCondition : ConditionalAction
		{
			public Shield target;
			public ShowCondition (Shield target, Action showAction) : base (showAction, dummy)
			{
				this.target = target;
			}

			protected override bool ConditionCheck ()
			{
				return target.mode != Mode.NoShield;
			}
		}

		public class DisapearCondition : ConditionalAction
		{
			public Shield target;
			public DisapearCondition (Shield target, Action actionA, Action actionB) : base (actionA, actionB)
			{
				this.target = target;
			}
			
			/// <summary>
			/// HideAndMantain is consumed here: it allows one hide and switches the mode to
			/// Mantain.
			/// </summary>
			protected override bool ConditionCheck ()
			{
				if (target.mode == Mode.HideAndMantain)
				{
					target.mode = Mode.Mantain;
					return true;
				}
				return target.mode == Mode.AutoHide;
			}
		}
	}
}
