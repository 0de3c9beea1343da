/*
 * Bootstraps shared services. On Awake the instance registers as the one returned by Get,
 * overwriting any earlier one, and creates build settings, debug tools and, if enabled, the game
 * pad. It updates the debug tools each frame and the game pad in LateUpdate.
 */
using System.IO;

using UnityEngine;

namespace lemon
{
    public class Lemon : MonoBehaviour
    {
        public bool createGamePad = true;

        private static Lemon ms_lemon;

        public static Lemon Get()
        {
            return ms_lemon;
        }

        void Awake()
        {
            ms_lemon = this;

            Create();
        }

        private void Create()
        {
            BuildSettings.Create();
            DebugTools.Create();

            if (createGamePad)
            {
                GamePad.Init();
            }
        }

        void Update()
        {
            DebugTools.Get().Update();
        }

        void LateUpdate()
        {
            if (createGamePad)
            {
                GamePad.LateUpdate();
            }
        }
    }
}
