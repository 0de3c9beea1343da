/*
 * Makes a slide whose title, when present, is recolored with the special color of the palette read
 * at construction.
 */
using UnityEngine;

using lemon;

using lemon.slide;

namespace flatHeroes
{
public class FlatHeroesSlide : Slide {
	
	public Palette palette;
	
	public float gameVolume = -1;

	public FlatHeroesSlide() : base() {
		palette = StyleManager.currentPalette;
	}


	protected override void FormatTitle()
	{
		if(title != null)
		{
			base.FormatTitle();
			title.SetOpaqueColor(palette.special);
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
}
