/*
 * On desktop, shows a one-time popup when keyboard input arrives outside gameplay, freezing time
 * through a zero multiplier until the popup closes, then destroys itself and the popup. It is
 * disabled when keyboard use isn't allowed or the message has been accepted more than twice. On
 * other platforms the object is destroyed at once.
 */
using lemon;
using UnityEngine;


namespace flatHeroes
{

    public class KeyboardWarning : MonoBehaviour {
        private enum State
        {
            Off,
            Showing,
        }


		private bool m_hasShownWarning = false;

		private State m_currentState = State.Off;

		private PopUpMessageBetterWithGamepad m_popUp;

		void Start(){
            this.m_hasShownWarning = this.m_hasShownWarning || Publishing.Get().allowUseKeyboard == false;
            this.m_hasShownWarning = this.m_hasShownWarning || SaveGameManager.Get().GetGeneralStat(SaveGameManager.StatsGame.NumTimesAcceptedKeyboardMessage, 0) > 2;

            if (PlatformUtils.IsDesktopPlatform())
            {
                m_popUp = PopUpMessageBetterWithGamepad.GenerateGameObject();
                m_popUp.SetShowTimeMode(TimeMode.Real);
            }
            else
            {
                m_hasShownWarning = true;
                Destroy(this.gameObject);
            }
        }
        void Update()
        {
            if (Game.Get().GetState() == Game.State.InGame)
            {
                return;
            }
            // The 0.5 s grace ignores input arriving just after the level loads.
            if (Input.inputString.Length != 0 && Time.timeSinceLevelLoad > 0.5f)
            {   
                if (!this.m_hasShownWarning && this.m_currentState == State.Off)
                {
                    this.ShowWarning();
                }
            }

            if (this.m_currentState == State.Showing)
            {
                // The popup's Show action is polled each frame; once it is inactive, the time
                // multiplier is released.
                if (!this.m_popUp.Show().isActive)
                {
                    this.FinishAndDestroy();
                }
            }
        }

        private void FinishAndDestroy(){
            this.m_currentState = State.Off;
            TimeManager.Get().FinishMultiplier(this);

			Destroy(this.m_popUp.gameObject);
			Destroy(this.gameObject);
		}

		public void ShowWarning(){
            this.m_hasShownWarning = true;

            TimeManager.Get().MultiplyTime(this, 0f);

			this.m_currentState = State.Showing;
            this.m_popUp.Show().Execute();
		}
    }
}
