/*
 * Builds an animated title logo out of a textured text quad, a hidden player shape, a ring, a
 * winner mark and a menu label. The factory methods create the GameObject and call Init. Init
 * picks the texture and ring size from the style and the label from labelText, then builds the pow
 * transition and calls SetPow and SetColor. Each frame, Update copies sizeR and cornerR onto the
 * player shape. In Pow mode it ties the winner mark's offset and scale to the logo's x scale. In
 * TextLabel mode it eases the label toward the player. SetMode switches between the two modes.
 */
using UnityEngine;
using System;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class FlatHeroesTitle : LemonObject 
	{
		/// <summary>
		/// Multiplied by Time.deltaTime to get the Lerp fraction in Update. At 60 fps, 16/60 ≈ 0.27
		/// of the remaining distance is covered per frame.
		/// </summary>
		public float 				labelFollowFactor 		= 16;
		/// <summary>
		/// Added to the player's world position to get the label's goal. The SurvivalDemo case in
		/// Init overwrites it.
		/// </summary>
		public Vector3 				labelPositionOffset 	= new Vector3(0.084f,0.0888f,0);
		/// <summary>
		/// Minimum height the label is kept above objectToDodge while following.
		/// </summary>
		public float 				dodgeRadius 			= 0.5f;
		public bool 				textFollow 				= true;
		/// <summary>
		/// Multiplied by the logo's x scale to size the winner mark once the transition ends.
		/// SetPow's tween ends at a literal 0.03, so this default matches it and the mark does not
		/// jump.
		/// </summary>
		public float 				powScaleFactor 			= 0.03f;
		public TwoSidedRoundedQuadrillateralHollow m_player = null;
		public GameObject text { get; private set; }
		public WinerSquare winnerSquare = null;
		public Circle attackCircle = null;
		public MenuLabel textLabel = null;

		/// <summary>
		/// Runs the scale and offset tweens in parallel. Update reads isActive to decide whether
		/// the tween or the formula drives the winner mark.
		/// </summary>
		private ActionParallelList m_powTransition   = null;
		private ScaleInterpolation m_powScale        = null;
		private Vector3Interpolation m_offsetInterpolation = null;
		
		public Transform objectToDodge  = null;
		
		/// <summary>
		/// Starts as Pow, so Update drives the winner mark until SetMode changes it.
		/// </summary>
		private Mode 	m_mode 				    = Mode.Pow;
		
		/// <summary>
		/// Init reads this in its label switch, so it must be set before Init runs, as the third
		/// factory does.
		/// </summary>
		public LabelText labelText 				= LabelText.SurvivalMode;
		/// <summary>
		/// Written onto the player's contours every frame in Update, which overrides the 0.6 inner
		/// size set in Init.
		/// </summary>
		public float sizeR = 0.5f;
		public float cornerR = 0.2f;
		/// <summary>
		/// When true, SetColor uses the palette's attack RGB with the alpha of the given color.
		/// </summary>
		public bool circleAttackColor = false;
		
		public enum LabelText
		{
			Demo,
			SurvivalDemo,
			WavesMode,
			SurvivalMode,
		}


		public enum Style
		{
			Lovelo,
			Comic
		}
		
    	public enum Mode
    	{
    		Pow = 0,
    		TextLabel = 1
    	}
		
		public static FlatHeroesTitle GenerateGameObject()
		{
			GameObject gameObject = new GameObject();
			var titleLogo = gameObject.AddComponent<FlatHeroesTitle>();
			titleLogo.Init( StyleManager.titleStyle, false );
			return titleLogo;
		}
		
		public static FlatHeroesTitle GenerateGameObject(Style style, bool withoutO)
		{
			GameObject gameObject = new GameObject();
			var titleLogo = gameObject.AddComponent<FlatHeroesTitle>();
			titleLogo.Init( style, withoutO );
			return titleLogo;
		}
		
    	/// <summary>
    	/// Assigns labelText before Init because Init's label switch depends on it.
    	/// </summary>
    	public static FlatHeroesTitle GenerateGameObject( Style style, bool withoutO, LabelText labelText )
		{
			GameObject       gameObject = new GameObject();
			var titleLogo = gameObject.AddComponent<FlatHeroesTitle>();
			titleLogo.labelText = labelText;
			titleLogo.Init( style, withoutO );
			return titleLogo;
		}
		
    	public void Init( Style style, bool withoutO )
		{
			name 	  = "title logo";
			
			float innerRadius    = 1.0f;
			// innerRadius goes to the ring's outRadius and outerRadius to its inRadius. For Lovelo
			// the ring therefore spans 0.040 to 0.064.
			float outerRadius    = 0.8f;
			Vector3 localPos = Vector3.zero;
			Texture2D texture;
			
			switch ( style )
			{
				case Style.Lovelo:
					if ( withoutO )
					{
						texture = Resources.Load("titleWithoutO",typeof(Texture2D)) as Texture2D;
					}
					else
					{
						texture 	   = Resources.Load("title",typeof(Texture2D)) as Texture2D;
					}
					
					innerRadius    = 0.064f;
					outerRadius    = 0.040f;
					// Places the ring beside the text with a 0.0001 z offset from the quad, which
					// sits at local z zero.
					localPos       = new Vector3(0.2678f,0,-0.0001f);
				    break;
				case Style.Comic:
					if ( withoutO )
					{
						texture = Resources.Load("titleWithoutOComic",typeof(Texture2D)) as Texture2D;
					}
					else
					{
						texture 	   = Resources.Load("titleComic",typeof(Texture2D)) as Texture2D;
					}
					
					innerRadius    = 0.062f;
					outerRadius    = 0.046f;
					localPos       = new Vector3(0.2569f,0,-0.0001f);
					break;
				default:
				    // For any other value the texture stays null, so the quad is still built and
				    // only an error is logged.
				    texture = null;
				    Debug.LogError("Unknown tittle style");
				    break;
			}
			
			text 				= GameObject.CreatePrimitive(PrimitiveType.Quad);
			text.name           = "text";
			// Removes the collider that CreatePrimitive adds, so the quad only renders.
			Destroy(text.GetComponent<Collider>());
			// Gives the text quad an 8:1 width-to-height ratio.
			text.transform.localScale = new Vector3(1.0f, 0.125f, 1.0f );
			text.transform.parent = transform;
			text.transform.localPosition = Vector3.zero;
			text.GetComponent<Renderer>().material = new Material(ShaderUtils.transparentDiffuse);
			text.GetComponent<Renderer>().material.mainTexture = texture;
			
			// The player shape is built inactive, but its transform is still the winner mark's
			// target and the anchor of the label's goal position.
			m_player          = TwoSidedRoundedQuadrillateralHollow.GenerateGameObject( StyleManager.Get().playerRoundness*2.0f, 6, false);
			var innerA        = 0.6f;
			m_player.roundedQuadrilateralInContourA.width  = innerA;
			m_player.roundedQuadrilateralInContourA.height = innerA;
			m_player.gameObject.SetActive( false );
			m_player.name     = "player";
			
			m_player.SetFrontColor( StyleManager.currentPalette.special );
			m_player.transform.Reset();
			m_player.transform.parent = transform;
			m_player.transform.localScale    = Vector3.one*0.12f;
			m_player.transform.localPosition = Vector3.right*0.26f;
			m_player.GetFrontRenderer().material = new Material(ShaderUtils.transparentDiffuse);
			m_player.GetRearRenderer().material = new Material(ShaderUtils.transparentDiffuse);
			
			winnerSquare = WinerSquare.GenerateGameObject();
			winnerSquare.name = "logo winner mark";
			winnerSquare.transform.position = new Vector3(-0.1896349f, -2.0f, -13.5f);
			winnerSquare.gameObject.SetActive( false );
			


	
			attackCircle                 = Circle.GenerateGameObject();
			attackCircle.name            = "Attack Circle";
			attackCircle.outRadius       = innerRadius;
			attackCircle.inRadius        = outerRadius;
			attackCircle.numSegments     = 64;
			attackCircle.Init ();
			attackCircle.transform.SetParentAndReset( transform );
			attackCircle.transform.localPosition = localPos;
			attackCircle.GetComponent<Renderer>().material = new Material(ShaderUtils.transparentDiffuse);
			
			if ( withoutO )
			{
				attackCircle.gameObject.SetActive( false );
			}

			// Each of the four LabelText values has a case, so textLabel is assigned before the
			// name line below uses it.
			switch (labelText)
			{
				case LabelText.Demo:
					textLabel 							     = MenuLabel.GenerateGameObject("gameplay teaser", FontType.OpenSansRegular);
					textLabel.transform.localScale		     = Vector3.one*0.07f;
					textLabel.textLocalPosition 		     = textLabel.textLocalPosition + new Vector3(0.909f,-0.2f,0); 
					textLabel.transform.position		     = new Vector3(-0.1896349f, -2.0f, -13.5f);
					textLabel.labelScale				     = Vector3.one*0.7f;
					textLabel.labelPositionOffset 		     = Vector3.left*3;

					break;
				case LabelText.WavesMode:
					textLabel 							     = MenuLabel.GenerateGameObject("waves mode", FontType.OpenSansRegular);
					
					textLabel.transform.localScale		     = Vector3.one*0.18f;
					textLabel.textLocalPosition 		     = textLabel.textLocalPosition + new Vector3(0.4f,-0.2f,0); 
					textLabel.transform.position		     = new Vector3(-0.1896349f, -2.0f, -13.5f);
					textLabel.labelScale				     = Vector3.one*0.7f;
					textLabel.labelPositionOffset 		     = Vector3.left*3;
					
					break;

				case LabelText.SurvivalDemo:
					textLabel 							     = MenuLabel.GenerateGameObject("survival demo", FontType.OpenSansRegular);
					
					textLabel.transform.localScale		     = Vector3.one*0.12f;
					
					textLabel.textLocalPosition 		     = textLabel.textLocalPosition + new Vector3(0.66f,-0.2f,0); 
					textLabel.labelScale				     = Vector3.one*0.7f;
					textLabel.transform.position		     = new Vector3(-0.2896349f, -16.0f, -13.5f);


					// Unlike the other cases, this also changes this component's own offset,
					// giving a negative y so the label settles below the player.
					this.labelPositionOffset				 = new Vector3(0.084f,-0.12f,0);
					textLabel.labelPositionOffset 		     = new Vector3(-3.38f,-0.1f,0);
					
					break;
				case LabelText.SurvivalMode:
					textLabel 							     = MenuLabel.GenerateGameObject("survival mode", FontType.OpenSansRegular);
					textLabel.transform.localScale		     = Vector3.one*0.3f;
					textLabel.textLocalPosition 		     = textLabel.textLocalPosition + new Vector3(0.66f,-0.2f,0); 
					textLabel.labelScale				     = Vector3.one*0.7f;
					textLabel.labelPositionOffset 		     = Vector3.left*3;
			 		textLabel.transform.position		     = new Vector3(-0.2896349f, -2.0f, -13.5f);

					break;
			}
			
			textLabel.name 								 = "title text label";
			
			// The zero end is a placeholder until SetPow sets the real end. useCurrentValueAsStart
			// makes the tween start from whatever scale the mark has.
			m_powScale                = new ScaleInterpolation(winnerSquare.transform, Vector3.zero, 0.2f, Ease.OutQuad );
			m_powScale.useCurrentValueAsStart = true;

			m_offsetInterpolation      = new Vector3Interpolation(Vector3.zero, Vector3.zero, 0.2f, Ease.OutQuad);
			
			m_powTransition         = new ActionParallelList();
			m_powTransition.Add( m_powScale );
			m_powTransition.Add( m_offsetInterpolation );
			
			// Targets the winner mark at the player and starts its pop-in tween.
			SetPow( winnerSquare );
			
						SetColor( StyleManager.Get().GetSpecialColor() );
		}
		
		/// <summary>
		/// Ignored in Pow mode. Only in TextLabel mode does it change whether the label follows.
		/// </summary>
		public void SetFollow( bool follow )
		{
			switch (m_mode)
			{
				case Mode.Pow:
				  break;
				case Mode.TextLabel:
				  textFollow = follow;
				  break;
			}
		}
		
		void Update()
		{
			m_player.roundedQuadrilateralInContourA.width=sizeR;
			m_player.roundedQuadrilateralInContourA.height=sizeR;
			m_player.roundedQuadrilateralContourA.cornerRadius=cornerR;
			m_player.roundedQuadrilateralInContourA.cornerRadius=cornerR;
			
			switch (m_mode)
			{
				case Mode.Pow:
					
					// The offset scales with the logo. For example, localScale.x = 2 gives an
					// offset of 0.18 and a mark scale of 0.03 × 2 = 0.06.
					var factorX      = transform.localScale.x;
					var offset       = 0.09f*factorX;
					
					// While the tween runs, the offset comes from its value and the scale from
					// m_powScale. Afterwards both are recomputed every frame, so the mark follows
					// later changes to the logo's scale.
					if ( m_powTransition.isActive )
					{
						winnerSquare.positionOffset 	 = m_offsetInterpolation.val;
					}
					else
					{
						winnerSquare.positionOffset 	 = new Vector3(offset, offset, 0);
						winnerSquare.transform.localScale = Vector3.one*this.powScaleFactor*factorX;
					}
					
					break;
					
				case Mode.TextLabel:
					if ( textFollow )
					{
						var goalPos  = m_player.transform.position 
									 + labelPositionOffset;

						// Exponential easing. With factor 16 at 60 fps, a label 1 unit away moves
						// about 0.27 this frame.
						var newPos = Vector3.Lerp( textLabel.transform.position, goalPos, Time.deltaTime*labelFollowFactor);
						if ( objectToDodge != null )
						{
							// Clamps only y. For example, with the dodge object at y = 1 and a
							// radius of 0.5, the label never goes below 1.5.
							var  y = Mathf.Max( newPos.y, objectToDodge.position.y+dodgeRadius );
							newPos = new Vector3(newPos.x, y, newPos.z);
						}
						textLabel.transform.position  = newPos;
					}
						

					break;
			}
		}
		
		public void SetMode( Mode mode )
		{
			m_mode = mode;
			
			switch (m_mode)
			{
				case Mode.Pow:
					// Switching to Pow only hides the label; the winner mark is not shown again
					// here.
					textLabel.Hide().Execute(); 
			    	break;
				case Mode.TextLabel:
					winnerSquare.Hide( ).Execute();
					textLabel.Show().Execute();
					break;
			}
		}
		
		/// <summary>
		/// Replaces the winner mark, aims it at the player and retargets the scale tween. The
		/// offset tween keeps its zero start from Init, so the offset grows from zero to 0.09 ×
		/// scale over 0.2 s.
		/// </summary>
		public void SetPow( WinerSquare pow )
		{
			winnerSquare  = pow;
			pow.SetTarget( m_player.transform );
			var factorX      = transform.localScale.x;
			var offset       = 0.09f*factorX;
			
			{
				m_offsetInterpolation.end = new Vector3(offset, offset, 0);
	
				m_powScale.target = pow.transform;
				// The literal 0.03 equals powScaleFactor's default, which Update applies once the
				// tween finishes.
				m_powScale.end    = Vector3.one*0.03f*factorX;
				
				m_powTransition.Execute();
			}

		}
		
		/// <summary>
		/// Pushes one color to the base object, the text material, the player front and the ring.
		/// The ring may take the palette's attack hue instead.
		/// </summary>
		public override void SetColor( Color color )
		{
			base.SetColor(color);
			text.GetComponent<Renderer>().material.color   = color;
			m_player.SetFrontColor( color );
			if ( circleAttackColor )
			{
				var attack                     = StyleManager.currentPalette.attack;
				attackCircle.color = new Color(attack.r,attack.g,attack.b,color.a);
			}
			else
			{
				attackCircle.color = color;
			}
		}
		
		/// <summary>
		/// Wraps SetFollow with a fixed argument as a lemon Action so it can be queued with other
		/// actions.
		/// </summary>
		public lemon.Action GenerateSetFollowAction( bool follow )
		{
			return new DelegateActionBool(SetFollow,follow);
		}
		

	}
	
}
