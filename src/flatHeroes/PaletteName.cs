/*
 * Names the colour palettes, numbered from 0 in declaration order.
 */
using UnityEngine;

namespace flatHeroes
{
	public enum PaletteName
	{
		Prototype5 = 0,
		The80s,
		NeonPunk,
		FastFlow,
		Yumi,
		EmoKid,
		Play,
		Neat,
		Tropical,
		Vanilla,
		Aprils1s,
		Imperial,
		Winter,
		IceCream,
		Fall,
		Emo,
		Minimal,
		The90s,
		Excitement,
		BlackAndWhite, 
		Steampunk,
		Ovall4,
		Violet,
		Rio,
		NeatNaitPinkTheme,
		Black, 
		OlliOlli, 
		Erwin3, 
		OlliOlli2,
		FlatUIColors,
		OceansFive,
		/// <summary>
		/// Equals 31, the number of palettes; new palettes must go above it so that it stays the
		/// count.
		/// </summary>
		Count
	}
}
