/*
 * Builds a grid of rounded squares sized to the main camera's aspect. Each square takes one of the
 * first four player colours of the current palette, chosen by colorPattern, with rare enemy or
 * special colour overrides. Start sets generate, so the next Update calls Generate once. Generate
 * records each cell's palette index so later cells can compare against their left and lower
 * neighbours.
 */
using UnityEngine;
using flatHeroes;
using lemon.flat;
using lemon.pool;

public class LogoMosaic : lemon.LemonObject
{
	public enum ColorPattern
	{
		Random = 0,
		Sequence,
		PerRowSequence,
		RandomAvoidRepetition
	};

	/// <summary>
	/// Palette index (0-3) chosen for each [column, row]. Overrides are not recorded here, so
	/// neighbour checks use the underlying player colour.
	/// </summary>
	int[,] m_colorIndices;

	TwoSidedRoundedQuadrillateral[,] m_roundedShapes;

	public bool generate = false;

	public ColorPattern colorPattern = ColorPattern.Sequence;

	public int numWidthElements = 20;

	public float cornerRadious = 0.1f;

	public float spaceBetweenElements = 0.1f;

	public bool addDangerColor = true;

	public bool addSpecialColor = true;

	void Start()
	{
		generate = true;
	}

	public void Generate()
	{
		// Rows follow the camera aspect: 20 columns at 16:9 (aspect about 1.78) give (int)11.25 =
		// 11 rows.
		int heightElements = (int)(numWidthElements * (1 / Camera.main.aspect));
		m_roundedShapes = new TwoSidedRoundedQuadrillateral[numWidthElements, heightElements];
		m_colorIndices = new int[numWidthElements, heightElements];
		float size = 0.2f;
		float totalSize = spaceBetweenElements + size;

		// Centres the grid on the parent: with 20 columns and a pitch of 0.2 + 0.1 = 0.3, x starts
		// at -3.
		Vector3 startPoint = new Vector3(numWidthElements * -0.5f * totalSize, heightElements * -0.5f * totalSize, 0);

		int[,] colorAvoidRepeatRow = new int[,]
		{
			{0,1,2,3},
			{0,3,1,2},
			{3,0,2,1},
			{1,2,3,0},
			{0,2,1,3}
		};

		for (int i = 0; i < numWidthElements; i++)
		{
			for (int j = 0; j < heightElements; j++)
			{
				TwoSidedRoundedQuadrillateral item = TwoSidedRoundedQuadrillateral.GenerateGameObject(cornerRadious, 8, false);
				item.transform.SetParent(transform, true);
				item.transform.localScale = 
					new Vector3(size, size, size);
				item.transform.localPosition = 
					startPoint + new Vector3(i * totalSize, j * totalSize, 0);

				int colorIndex = 0;
				switch (colorPattern)
				{
				case ColorPattern.Random:
					colorIndex = Random.Range(0, 4);
					break;
				case ColorPattern.Sequence:
					colorIndex = (i + j) % 4;
					break;
				case ColorPattern.PerRowSequence:
					colorIndex = colorAvoidRepeatRow[j % 4, i % 4];
					break;
				case ColorPattern.RandomAvoidRepetition:
					{
						int sameSign = lemon.Utils.BoolToSign(i % 2 == 0);
						bool availableColor = false;

						colorIndex = Random.Range(0, 4);
						// Redraws until the colour differs from the cell below and the one to the
						// left. At most two of the four colours are excluded, so a valid colour
						// exists.
						while (! availableColor)
						{
							colorIndex = Random.Range(0, 4);
							bool availableColorFromDown = 
								j == 0 || m_colorIndices[i, j - 1] != colorIndex;

							bool availableColorFromLeft = 
								i == 0 || m_colorIndices[i - 1, j] != colorIndex;

							availableColor = availableColorFromDown && availableColorFromLeft;

							if (! availableColor)
							{
								colorIndex = (colorIndex + sameSign)% 4;
								if(colorIndex < 0)
								{
									colorIndex = 3;
								}
								colorIndex = colorIndex % 4;
							}
						}
					}
					break;
				}

				item.SetFrontColor(flatHeroes.StyleManager.currentPalette.players[colorIndex]);

				// Random.Range excludes its upper bound, so each override hits with chance 1 in 2
				// × numWidthElements (1 in 40 at 20 columns). If both hit, special wins because it
				// is applied last.
				if (addDangerColor &&
					Random.Range(0, numWidthElements * 2) == 1
					)
				{
					item.SetFrontColor(flatHeroes.StyleManager.currentPalette.enemy);
				}

				if (addSpecialColor &&
					Random.Range(0, numWidthElements * 2) == 1
					)
				{
					item.SetFrontColor(flatHeroes.StyleManager.currentPalette.special);
				}

				m_roundedShapes[i, j] = item;
				m_colorIndices[i, j] = colorIndex;
			}
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (generate)
		{
			Generate();
		}

		// Cleared after the check so that one request rebuilds only once.
		generate = false;
	}
}
