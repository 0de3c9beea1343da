/*
 * Watches every Rewired player for a fixed sequence of button actions. When one player enters the
 * whole sequence, it counts the completion and dispatches a static event. Each player keeps
 * separate progress, so one player's presses never disturb another's sequence. Unless
 * allowMultipleTimes is set, detection stops after the first completion.
 */
using UnityEngine;
using lemon;

public class KonamiCode : MonoBehaviour {

    /// <summary>
    /// Progress of one player: the index of the next expected action, and the unscaled seconds
    /// since the last accepted step.
    /// </summary>
    private class ComboInfo
    {
        public int actionIndex = 0;
        public float accumTime = 0.0f;

        public void Break() {
            actionIndex = 0;
            accumTime = 0.0f;
        }

        public void MoveNext() {
            actionIndex++;
            accumTime = 0.0f;
        }
    }

    /// <summary>
    /// Longest allowed gap, in unscaled seconds, between two consecutive correct presses; the clock
    /// restarts on each accepted step.
    /// </summary>
    public float windowTime = 0.5f;
    public string[] actionsChord = new string[]{"DPad Up", "DPad Up", "DPad Down", "DPad Down", "DPad Left", "DPad Right", "DPad Left", "DPad Right", "B", "A"};
    public bool allowMultipleTimes = false;
    private ComboInfo[] m_playerComboInfo = null;

    private static KonamiCode ms_instance = null;
    public static KonamiCode Get()
    {
        return ms_instance;
    }

    public int numTimesIntroduced
    {
        get; private set;
    }

    private void Awake()
    {
        ms_instance = this;
        numTimesIntroduced = 0;

        // One record per player, indexed the same way as AllPlayers in Update.
        m_playerComboInfo = new ComboInfo[Rewired.ReInput.players.allPlayerCount];
        for(int i = 0; i < Rewired.ReInput.players.allPlayerCount; ++i)
        {
            m_playerComboInfo[i] = new ComboInfo();
        }
    }

    private void Update()
    {
        if(!allowMultipleTimes && numTimesIntroduced > 0)
            return;

        for(int i = 0; i < Rewired.ReInput.players.allPlayerCount; ++i)
        {
            Rewired.Player currentPlayer = Rewired.ReInput.players.AllPlayers[i];
            ComboInfo comboInfo = m_playerComboInfo[i];

            if(currentPlayer.GetAnyButtonDown())
            {
                // A press is judged only against the expected action; any other button down this
                // frame sends the player back to the first action.
                if(currentPlayer.GetButtonDown(actionsChord[comboInfo.actionIndex]))
                {
                    comboInfo.MoveNext();

                    if(comboInfo.actionIndex >= actionsChord.Length)
                    {
                        OnIntroduced();
                        comboInfo.Break();
                    }
                }
                else
                {
                    comboInfo.Break();
                }
            }
            else
                comboInfo.accumTime += Time.unscaledDeltaTime;

            // Example with windowTime 0.5: after two Up presses, 0.6 s with no button down resets
            // the player to index 0. A player with no progress is never reset here.
            if(comboInfo.accumTime > windowTime && comboInfo.actionIndex > 0)
                comboInfo.Break();
        }
    }

    /// <summary>
    /// Static, so listeners can subscribe without needing the instance from Get.
    /// </summary>
    public static lemon.Event onKonamiCodeIntroduced = new lemon.Event();
    private void OnIntroduced()
    {
        numTimesIntroduced++;
        onKonamiCodeIntroduced.Dispatch();

        Debug.Log("KONAMI CHAPA");
    }

    public bool HasBeenIntroduced()
    {
        return numTimesIntroduced > 0; 
    }


    private void BreakCombo(int index)
    {

    }
}
