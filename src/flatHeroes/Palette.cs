/*
 * Holds a serializable color set, with four player colors, role colors for special, attack, enemy
 * and background, corner background colors and vignette and roundness values. GetColor maps a
 * ColorType to one of those colors. SameColors and Copy cover only the first
 * PlayerManager.numPlayers player colors and the four role colors. RetroPalette is excluded from
 * initial palettes and turns the post-process camera on and off through the use hooks.
 */
using UnityEngine;
using System;
using lemon;

namespace flatHeroes
{
	[Serializable]
	public class Palette : PaletteBase
	{
	    /// <summary>
	    /// Player1 to Player4 are 0 to 3, and GetColor uses them directly as indices into players.
	    /// </summary>
	    public enum ColorType
	    {
	        Player1, Player2, Player3, Player4,
	        Special, Attack, Enemy, Background,
	        Count
	    }

		public bool couldBeInitialPalette = true;
		public Color[] players;         // feed up to 4 players
		public Color special;			// weapon-like
		public Color attack;			// things that produce effect if colision
		public Color enemy;				// things that can be destroyed like enemies or props
		public Color background;		
		
		public Color backgroundTopLeft = Color.black;
		public Color backgroundTopRight = Color.black;
		public Color backgroundDownLeft = Color.black;
		public Color backgroundDownRight = Color.black;

		public float vignetteWeight = 0.3f;
		public float roundnessLevel = 1.0f;

		public Palette(string name)
		{
		    this.name = name;
	    	// Fixed at four entries, which the player1 to player4 properties index.
	    	players = new Color[4];
	    }
	    
	    public Color player1 { get { return players[0]; } set { players[0] = value; } }
	    public Color player2 { get { return players[1]; } set { players[1] = value; } }
	    public Color player3 { get { return players[2]; } set { players[2] = value; } }
	    public Color player4 { get { return players[3]; } set { players[3] = value; } }
	    
	    public Color GetColor(ColorType colorType)
	    {
	        switch (colorType)
	        {
	        case ColorType.Player1:
	        case ColorType.Player2:
	        case ColorType.Player3:
	        case ColorType.Player4:
	        	return players[(int)colorType];
	        case ColorType.Special: return special;
	        case ColorType.Attack: return attack;
	        case ColorType.Enemy: return enemy;
	        case ColorType.Background: return background;
	        // Count, or any value outside the enum, yields cyan.
	        default: return Color.cyan;
	        }
	    }

		public bool SameColors(Palette other)
		{
			// Each comparison uses &= rather than an early return, so every field is checked. The
			// loop assumes numPlayers is at most the length of both players arrays.
			bool equal = true;
			for (int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				equal &= this.players[i] == other.players[i];
			}
			equal &= this.background == other.background;
			equal &= this.special == other.special;
			equal &= this.attack == other.attack;
			equal &= this.enemy == other.enemy;

			return equal;
		}

		/// <summary>
		/// The name, couldBeInitialPalette, corner colors, vignetteWeight and roundnessLevel stay
		/// unchanged.
		/// </summary>
		public void Copy(Palette other)
		{
			for (int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				players[i] = other.players[i];
			}
			background = other.background;
			special = other.special;
			attack = other.attack;
			enemy = other.enemy;
		}

		/// <summary>
		/// Empty by default. RetroPalette overrides both hooks.
		/// </summary>
		public virtual void OnUse()
		{		}

		public virtual void OnFinishUse()
		{		}
	}

	[Serializable]
	public class RetroPalette : Palette
	{
		public RetroPalette(string name) : base(name)
		{
			// A retro palette can never be chosen as the starting palette.
			couldBeInitialPalette = false;
		}

		public override void OnUse()
		{
			// OnFinishUse reverses this toggle.
			CameraManager.Get().UsePostProcessCamera(true);
		}

		public override void OnFinishUse()
		{
			CameraManager.Get().UsePostProcessCamera(false);
		}
	}
}
