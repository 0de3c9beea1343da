/*
 * Singleton component holding one empty effect object per vibration effect. EffectList's last
 * entry, None, sets the array size. Awake fills the array, then publishes the instance, so Get
 * returns null until some instance has woken.
 */
using UnityEngine;

namespace flatHeroes
{
    public class VibrationLibrary : MonoBehaviour
    {
        public enum EffectList
        {
            PlayerStep,
            PlayerLand,
            MeleeAttack,
            Repel,              // rePel melle
            DangerWallKill,
            PlayerReconstruct,
            Charge,
            FinishCharge,
            ShootBullet,
            RepelBullet,
            BulletHitPlayer,
            BulletHitEnemy,
            UsePickUp,
            GainWinnerSquare,
            MenuChoseOption,
            PlayerJoin,
            HoldButton,
            PressButton,
            CancelButton,
            CountDown0,
            CountDown1,
            CountDown2,
            CountDownPlay,
            OnPressStart,

            RalneVioIcon,
            EldeViaIcon,
            /// <summary>
            /// Its value equals the number of effects before it, 26, and sizes the array, so new
            /// effects must go above it.
            /// </summary>
            None
        }

        public class VibrateEffect
        {
        }

        //	---------------------------------------------------------
        //	VARIABLES
        //	---------------------------------------------------------

        static VibrationLibrary ms_instance = null;

        /// <summary>
        /// Sized for every effect except None; Init rebuilds it with a fresh object in each slot.
        /// </summary>
        public VibrateEffect[] vibrateEffects = new VibrateEffect[(int)EffectList.None];


        //	---------------------------------------------------------
        //	METHODS
        //	---------------------------------------------------------

        public static VibrationLibrary Get()
        {
            return ms_instance;
        }

        //	---------------------------------------------------------

        void Awake()
        {
            Init();

            // Assigned after Init, so Get never returns an instance with an unfilled array.
            ms_instance = this;
        }

        //	---------------------------------------------------------

        public void Init()
        {
            int w = (int)EffectList.None;

            vibrateEffects = new VibrateEffect[w];

            for (int i = 0; i < w; i++)
            {
                vibrateEffects[i] = new VibrateEffect();
            }
        }

        //	---------------------------------------------------------

        public void ResizeArray()
        {
        }
    }

}
