/*
 * Loads a table of UI strings from a text resource, one line per text id with one column per
 * language, and hands out copies of them in the current language. Init must run first: it sets the
 * singleton, fills the table, and picks the language from the saved option, falling back to the
 * Steam client language. Text meshes registered with AddTranslatedTextMesh are retranslated by
 * GenerateChangeAllTextMeshesLanguage, which switches the language immediately and returns an
 * animation that swaps each mesh's text. Output is passed through ArabicFixer whenever the current
 * language is Arabic.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class LocalizationManager
	{
		/// <summary>
		/// All translations of one text id, indexed by Language ordinal; a slot stays null if its
		/// column failed to parse.
		/// </summary>
		private class GameText
		{
			private TranslatedText[] m_translations;
			private FlatHeroesText m_id;

			public GameText(FlatHeroesText textId)
			{
				m_id=textId;
				m_translations=new TranslatedText[(int)Language.Count];
			}

			public void SetTranslation(Language language, TranslatedText translatedText)
			{
				m_translations[(int)language]=translatedText;
			}

			public TranslatedText GetTranslatedTextFor(Language language)
			{
				return m_translations[(int)language];
			}
		}

		/// <summary>
		/// A registered mesh plus the id and '*' parameter used to rebuild its text on a language
		/// change.
		/// </summary>
		private class TranslatedTextMesh
		{
			public TextMesh m_textMesh;
			public FlatHeroesText m_textId;
			public string m_parameter;
			
			
			
			public TranslatedTextMesh(TextMesh textMesh, FlatHeroesText textId, string parameter)
			{
				m_textMesh=textMesh;
				m_textId=textId;
				m_parameter = parameter;
			}
		}

		/// <summary>
		/// Ordinals are column positions in the translation file and array indices, so entries must
		/// not be reordered; Count sizes the arrays.
		/// </summary>
		public enum Language
		{
			English,
			Arabic,
			Bulgarian,
			Catalan,
			Czech,
			Danish,
			Dutch,
			Finnish,
			French,
			German,
			Greek,
			Italian,
			Japanese,
			Korean,
			Norwegian,
			Polish,
			Portuguese,
			Portuguese_Brazil,
			Romanian,
			Russian,
			Spanish,
			Swedish,
			Simplified_Chinese,
			Traditional_Chinese,
			Thai,
			Turkish,
			Ukrainian,
			Count
		}

		/// <summary>
		/// Ids must match the line keys of the translation file in the same order, since
		/// InitTranslations walks this enum in sequence.
		/// </summary>
		public enum FlatHeroesText
		{
			LanguageItself,
			Waves,
			Campaign,
			Survival,
			SurvivalMix, 
			SurvivalVertical,
			SurvivalSolo,
			SurvivalSteep,
			SurvivalArrows,
			Versus,
			Battle,
			Zones,
			Runner,
			Catch,
			Party,
			Exit,
			Small,
			Medium,
			Big,
			WorldX,
			NormalWorlds,
			HeroesWorlds,
			Coop,
			Next,
			BossFight,
			PressXToContinue,
			Continue,
			SkipLevel,
			Retry,
			Restart,
			NextRound,
			Menu,
			Ready,
			AI,
			AddAI,
			ClearAI,
			ClearScores,
			Teams,
			MatchScores,
			WorldXComplete,
			AlmostComplete,
			Options,
			LockPalette,
			MusicVolume,
			SfxVolume,
			Vibration,
			Screenshake,
			LeaderboardId,
			TwitchChannel,
			Language,
			ConnectGamepad,
			PlayWithGamepadTitle,
			PlayWithGamepadMessage,
			QuickMatch,
			Rematch,
			Yes,
			No,
			Locked,
			New,
			ViewHighscores,
			Tweet,
			ChallengeAgain,
			Leaderboards,
			OK,
			Tweeting,
			TweetPosted,
			WorldwideRank,
			NewHighScore,
			LowScore,
			TweetHighScore1,
			TweetHighScore2,
			TweetHighScore3,
			TweetHighScore4,
			TweetHighScore5,
			TweetTwitch,
			Count,
		}

		/// <summary>
		/// One translated string with display tweaks; scale is 1 and offset 0 when the file omits
		/// them.
		/// </summary>
		public class TranslatedText
		{
			public string stringText;
			public float scale;
			public float offset;
			
			public TranslatedText(string text, float scale, float offset)
			{
				stringText=text;
				this.scale = scale;
				this.offset = offset;
			}
		}

		public static lemon.Event onGameLanguageChange
		{
			get;
			private set;
		}
		
		private GameText[] m_gameText;
		private Language m_currentLanguage;

		private List<TranslatedTextMesh> m_translatedTextMeshes;

		/// <summary>
		/// Set by Init, not the constructor, so Get returns null until Init has run.
		/// </summary>
		private static LocalizationManager ms_instance;
		public static LocalizationManager Get()
		{
			return ms_instance;
		}

		public LocalizationManager ()
		{

		}

		public void Init()
		{
			ms_instance = this;

			// Allocated before InitTranslations, which stores into it.
			m_gameText=new GameText[(int)FlatHeroesText.Count];

			InitTranslations("localization/translations");

			m_translatedTextMeshes = new List<TranslatedTextMesh>();

			onGameLanguageChange = new lemon.Event();

			m_currentLanguage=GetDefaultGameLanguage();
			// The saved option wins; the detected default is only its fallback value.
			m_currentLanguage=(LocalizationManager.Language)SaveGameManager.Get().GetOptionState(OptionsMenu.Options.Language, (int)m_currentLanguage);
		}

		private void InitTranslations(string filePath)
		{
			
			TextAsset txt = (TextAsset)Resources.Load(filePath, typeof(TextAsset));          
			if(txt == null){ 
				Debug.LogError("Error loading localization file (" + filePath + ")");
				return;
			}
			
			System.IO.StringReader file = new System.IO.StringReader(txt.text);
			using (file) 
			{
				// Lines must read 'key::columns' with keys in enum order, compared
				// case-insensitively. Ids with no line get their lowercased enum name as text,
				// e.g. lines for LanguageItself and Campaign make Waves read 'waves'. Empty lines
				// are skipped.
				FlatHeroesText i= FlatHeroesText.LanguageItself;
				string line;
				do
				{
					line = file.ReadLine ();
					if(line!=null && line.Length>0)
					{
						string[] splitsA = line.Split(new string[] {"::"},System.StringSplitOptions.None);
						while(splitsA[0].ToLower()!=i.ToString().ToLower())
						{
							InitTranslation (i,i.ToString().ToLower());
							i++;
						}
						InitTranslation (i,splitsA[1]);
						i++;
					}
				}
				while(line!=null);
				// Ids after the last file line get the same lowercased-name fallback.
				for(;i<FlatHeroesText.Count;i++)
				{
					InitTranslation (i,i.ToString().ToLower());
				}
				file.Close();
			}
		}

		public static Language GetDefaultGameLanguage()
		{
			// Maps the Steam client language by prefix; Hungarian, unmatched values and an
			// uninitialized Steam all give English. Arabic and Catalan are never returned here.
			if(SteamManager.Initialized)
			{
				string dl = Steamworks.SteamApps.GetCurrentGameLanguage();

				if (dl.StartsWith ("brazilian")) {
					return Language.Portuguese_Brazil;
				} else if (dl.StartsWith ("bulgarian")) {
					return Language.Bulgarian;
				} else if (dl.StartsWith ("czech")) {
					return Language.Czech;
				} else if (dl.StartsWith ("danish")) {
					return Language.Danish;
				} else if (dl.StartsWith ("dutch")) {
					return Language.Dutch;
				} else if (dl.StartsWith ("english")) {
					return Language.English;
				} else if (dl.StartsWith ("finnish")) {
					return Language.Finnish;
				} else if (dl.StartsWith ("french")) {
					return Language.French;
				} else if (dl.StartsWith ("german")) {
					return Language.German;
				} else if (dl.StartsWith ("greek")) {
					return Language.Greek;
				} else if (dl.StartsWith ("hungarian")) {
					return Language.English;
				} else if (dl.StartsWith ("italian")) {
					return Language.Italian;
				} else if (dl.StartsWith ("japanese")) {
					return Language.Japanese;
				} else if (dl.StartsWith ("korean")) {
					return Language.Korean;
				} else if (dl.StartsWith ("norwegian")) {
					return Language.Norwegian;
				} else if (dl.StartsWith ("polish")) {
					return Language.Polish;
				} else if (dl.StartsWith ("portuguese")) {
					return Language.Portuguese;
				} else if (dl.StartsWith ("romanian")) {
					return Language.Romanian;
				} else if (dl.StartsWith ("russian")) {
					return Language.Russian;
				} else if (dl.StartsWith ("schinese")) {
					return Language.Simplified_Chinese;
				} else if (dl.StartsWith ("spanish")) {
					return Language.Spanish;
				} else if (dl.StartsWith ("swedish")) {
					return Language.Swedish;
				} else if (dl.StartsWith ("tchinese")) {
					return Language.Traditional_Chinese;
				} else if (dl.StartsWith ("thai")) {
					return Language.Thai;
				} else if (dl.StartsWith ("turkish")) {
					return Language.Turkish;
				} else if (dl.StartsWith ("ukrainian")) {
					return Language.Ukrainian;
				}
			}

			return Language.English;
		}

		public static bool IsDefaultCurrentLanguageJijijaja()
		{
			return IsJijijajaLanguage (GetDefaultGameLanguage ());
		}

		public static bool IsJijijajaLanguage(Language language)
		{
			// True for every language except the six listed.
			return language != Language.Russian
				&& language != Language.Simplified_Chinese
				&& language != Language.Traditional_Chinese
				&& language != Language.Bulgarian
				&& language != Language.Polish
				&& language != Language.Ukrainian;
		}
		
		private void InitTranslation(FlatHeroesText textId, string textLine)
		{
			GameText gameText = new GameText(textId);
			// Columns are split on '|' and map to Language ordinals in order; each is 'text',
			// 'text$scale' or 'text$scale$offset', parsed with the invariant culture. Example:
			// 'A|B$0.9|C$0.8$0.1' gives English A (1, 0), Arabic B (0.9, 0), Bulgarian C (0.8,
			// 0.1). A column whose numbers do not parse, or with more parts, is left null.
			string[] splits = textLine.Split(new char[]{'|'});
			for(int i=0;i<splits.Length;i++)
			{
				string[] innerSplits = splits[i].Split(new char[]{'$'});

				if(innerSplits.Length == 1)
				{
					gameText.SetTranslation((Language)i, new TranslatedText(innerSplits[0],1,0));
				}
				else if(innerSplits.Length == 2)
				{
					float scale;
					if(float.TryParse(innerSplits[1],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out scale))
						gameText.SetTranslation((Language)i, new TranslatedText(innerSplits[0],scale,0));
				}
				else if(innerSplits.Length == 3)
				{
					float scale;
					float offset;

					if(float.TryParse(innerSplits[1],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out scale) && float.TryParse(innerSplits[2],System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out offset))
						gameText.SetTranslation((Language)i, new TranslatedText(innerSplits[0],scale,offset));
				}
			}
			// Languages past the last column copy the English string with scale 1 and offset 0; a
			// lowercased fallback name has no '|', so it ends up in every language.
			for(int i=splits.Length;i<(int)Language.Count;i++)
			{
				gameText.SetTranslation((Language)i, new TranslatedText(gameText.GetTranslatedTextFor(Language.English).stringText,1,0));
			}
			m_gameText[(int)textId]=gameText;
		}

		public TranslatedText GetTranslatedText(FlatHeroesText textId)
		{
			return GetTranslatedText (textId, m_currentLanguage);
		}

		public TranslatedText GetTranslatedText(FlatHeroesText textId, Language language)
		{
			// Ids without a table entry fall back to their enum name run through CamelToText, with
			// a warning.
			if((int)textId >= m_gameText.Length || m_gameText[(int)textId] == null)
			{
				Debug.LogWarning("Text Id: "+textId+"has not been translated");
				return new TranslatedText(textId.ToString().CamelToText(),1,0);
			}

			TranslatedText translatedText = m_gameText[(int)textId].GetTranslatedTextFor(language);
			// A new object is returned, so callers can change it without altering the table. The
			// Arabic fix follows the current language, not the language argument.
			TranslatedText result = new TranslatedText(translatedText.stringText, translatedText.scale, translatedText.offset);

			if(m_currentLanguage == Language.Arabic)
			{
				result.stringText = ArabicSupport.ArabicFixer.Fix(translatedText.stringText);
			}

			return result;
		}

		public TranslatedText GetTranslatedTextWithParameter(FlatHeroesText textId, string parameter)
		{
			TranslatedText translatedText = m_gameText[(int)textId].GetTranslatedTextFor(m_currentLanguage);
			if(translatedText == null)
			{
				Debug.Log ("CUAC ");
			}
			TranslatedText result = new TranslatedText(translatedText.stringText, translatedText.scale, translatedText.offset);

			if(m_currentLanguage == Language.Arabic)
			{
				// Every '*' is replaced by the parameter before the Arabic fix; with an empty
				// parameter the asterisks are simply removed.
				result.stringText = ArabicSupport.ArabicFixer.Fix(translatedText.stringText.Replace("*",parameter));
			}
			else
			{
				result.stringText = translatedText.stringText.Replace("*",parameter);
			}

			return result;
		}
		
		public void AddTranslatedTextMesh(TextMesh textMesh, FlatHeroesText textId)
		{
			m_translatedTextMeshes.Add (new TranslatedTextMesh(textMesh, textId, ""));
		}

		public void AddTranslatedTextMesh(TextMesh textMesh, FlatHeroesText textId, string parameter)
		{
			m_translatedTextMeshes.Add (new TranslatedTextMesh(textMesh, textId, parameter));
		}

		public Action GenerateChangeAllTextMeshesLanguage(Language newLanguage)
		{
			// The language and the event change right away, before the returned action runs; the
			// new texts are also looked up now.
			m_currentLanguage = newLanguage;

			onGameLanguageChange.Dispatch ();
			ActionParallelList result = new ActionParallelList ();

			for(int i = 0;i<m_translatedTextMeshes.Count;i++)
			{
				if(m_translatedTextMeshes[i].m_textMesh == null)
				{
					// Entries whose mesh was destroyed are dropped; i is stepped back so the next
					// entry, now at i, is not skipped.
					m_translatedTextMeshes.RemoveAt(i);
					i--;
					continue;
				}

				TranslatedTextMesh translatedMesh = m_translatedTextMeshes[i];
				// Alpha and size are captured when the action is built and restored at the end of
				// its animation.
				float originalAlpha = translatedMesh.m_textMesh.color.a;
				float originalSize = translatedMesh.m_textMesh.fontSize;

				ActionList individualAction = new ActionList();

				// Per mesh: fade out over 0.05 s, swap the text, then fade back in while growing
				// from 80% of the font size over 0.12 s, e.g. from 32 to 40.
				individualAction.Add (new TextMeshColorAlphaInterpolation(translatedMesh.m_textMesh, 0f, 0.05f,Ease.InSin));
				individualAction.Add (new TextMeshSetText(translatedMesh.m_textMesh, GetTranslatedTextWithParameter(translatedMesh.m_textId, translatedMesh.m_parameter).stringText));

				ActionParallelList parallelAppearAction = new ActionParallelList();

				parallelAppearAction.Add (new TextMeshColorAlphaInterpolation(translatedMesh.m_textMesh, originalAlpha, 0.12f,Ease.OutSin));
				parallelAppearAction.Add (new TextMeshSizeInterpolation(translatedMesh.m_textMesh,originalSize*0.8f,originalSize,0.12f,Ease.OutSin));

				individualAction.Add (parallelAppearAction);

				result.Add (individualAction);

			}

			return result;
		}
	}
}
