/*
 * Lists the font choices; None comes last, after all the named fonts.
 */
using UnityEngine;

public enum FontType {
	OpenSansRegular,
	OpenSansLight,
	CorbertRegular,
	CorbertMedium,
	ProximaNova,
	ProximaNovaLight,
	NunitoLight,
	ComicSans,
	None
}
