using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class SongsLibrary : MonoBehaviour 
	{
		//Singleton
		private static SongsLibrary ms_instance = null;
		
		public List<SongLayered> songs = new List<SongLayered>();

		/// <summary>
		/// Returns null until some instance has run Awake.
		/// </summary>
		public static SongsLibrary Get()
		{
			return ms_instance;
		}
		
		//Awake is called when the script instance is being loaded.
		private void Awake()
		{
			// The first instance to wake becomes the singleton; later ones are ignored, not
			// destroyed.
			if (ms_instance == null)
			{
				//if not, set instance to this
				ms_instance = this;
			}
		}

		// Look for a song by its name.
		public Song GetSong(string title)
		{
			for(int i = 0; i < songs.Count; ++i )
			{
				// Returns the first song whose name matches exactly, case-sensitive; with
				// duplicate names the later songs are never found.
				if( songs[i].name.Equals( title) )
				{
					return songs[i];
				}
			}
			
			return null;
		}
		
		public bool DoesSongExists( string title )
		{
			return ( GetSong( title ) != null );
		}
		
		// Get the list of Songs names.
		public List<string> GetSongsList()
		{
			List<string> songNames = new List<string>();
			
			for(int i = 0; i < songs.Count; ++i )
			{
				songNames.Add( songs[i].name );
			}
			return songNames;
		}
		
		/// <summary>
		/// The new song is added to the library straight away with default layer names, not a
		/// title.
		/// </summary>
		public SongLayered CreateLayeredSong()
		{
			SongLayered song = new SongLayered();
			songs.Add( song );
			return song;
		}
	}
}
