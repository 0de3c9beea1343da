/*
 * Scene component holding prefab references assigned in the Inspector. A static accessor is set in
 * Awake, so Get returns null before any Awake and the most recently awakened instance after that.
 * Both text generators swap in the Comic Sans prefab while StyleManager.useComicSansWithoutControl
 * is set.
 */
using UnityEngine;
using lemon.flat;
using lemon;

namespace flatHeroes
{
    public class GamePrefabs : MonoBehaviour
    {
        private static GamePrefabs ms_instance;

        [Header("Geometry")]
        public Shape shape;
		public Circle circlePrefab;
		public CircleElastic circleElasticPrefab;

        [Header("Text")]
        public TextMesh textMeshCorbetRegular;
        public TextMesh textOpenSansLight;
        public TextMesh textMeshComicSans;

        [Header("Flat Heroes")]
        public PlayerStats playerPrefab;

        public ScenarioArea scenarioPrefab;

        public GettingAwesomeParticle gettingAwesomeParticle;

        public PlayCountDown playCountDown;

        [Header("FH promotion")]
        public MovieTexture gifMovie;
        public MovieTexture trailerMovie;
     
        void Awake()
        {
            ms_instance = this;
        }
     
        public static GamePrefabs Get()
        {
            return ms_instance;
        }

        public TextMesh GenerateTextMeshCorbetRegular()
        {
            TextMesh textMeshRefab = StyleManager.useComicSansWithoutControl ? textMeshComicSans : textMeshCorbetRegular;
            // Spawned at x = 1000, away from the play area. The Open Sans generator keeps the
            // prefab's own position instead.
            return Object.Instantiate(textMeshRefab, Vector3.right * 1000.0f, Quaternion.identity);
        }

        public TextMesh GenerateTextMeshOpenSans()
        {
            TextMesh textMeshRefab = StyleManager.useComicSansWithoutControl ? textMeshComicSans : textOpenSansLight;
            return Object.Instantiate(textMeshRefab);
        }
    }
}
