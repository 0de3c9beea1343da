/*
 * Shows a player's score as transitioned text that trails the player. Init builds a show list and
 * a hide list, and each one first stops the other, so the latest call wins. Show sets the offset
 * and color, enables the text and this script, and snaps the text to the player with or without
 * the offset depending on a condition. Update then eases the text toward the player's position
 * plus positionOffset. Hide zeroes the offset and waits 0.5 s while the text slides in, then
 * disables both and snaps the text onto the player.
 */
using UnityEngine;
using lemon;

namespace flatHeroes {
public class PlayerScoreText : MonoBehaviour {

	PlayerStats m_owner;
	Vector3 defaultOffset = new Vector3(0.25f, 0.25f, 0.05f);

	public Vector3 positionOffset;

	/// <summary>
	/// Lerp rate per second. At 60 fps, t is about 0.27, so the text covers about a quarter of the
	/// remaining distance each frame.
	/// </summary>
	float followFactor = 16;

	WinerSquare m_currentWinnerSquare = null;

	TextObjectTransitioned m_scoreText;

	public void Init( PlayerStats player ){
		m_owner = player;
		m_scoreText = TextObjectTransitioned.GenerateObject( FontType.CorbertMedium );
		// Sorting order -1 draws the score behind renderers left at the default order 0.
		m_scoreText.textMeshMain.GetComponent<Renderer> ().sortingOrder = -1;
		m_scoreText.textMeshTransition.GetComponent<Renderer> ().sortingOrder = -1;
		m_scoreText.transform.localScale = Vector3.one * 0.8f;
		m_scoreText.anchor = TextAnchor.MiddleCenter;
		m_scoreText.text = "0";

		m_show = new ActionParallelList ();
		m_hide = new ActionList ();

		CopyPositionAction copyPos = new CopyPositionAction (m_scoreText.transform, m_owner.transform, false);
		copyPos.offset = defaultOffset;

		m_show.Add (new StopAction (m_hide));
		m_show.Add (new DelegateAction (OnActive));
		m_show.Add (m_scoreText.ShowInmediate ());
		m_show.Add (new ActivateGameObject(m_scoreText.gameObject, true));
		// Chooses between the offset copy built above and a plain copy onto the player's position,
		// depending on DoesPlayerHasPowConditionalAction's check.
		m_show.Add (new DoesPlayerHasPowConditionalAction( m_owner, copyPos,
			new CopyPositionAction (m_scoreText.transform, m_owner.transform, false)
		));
		// Enabling the script starts the per-frame following in Update.
		m_show.Add (new ActivateScript (this, true));

		ActionParallelList tempParallelHide = new ActionParallelList ();
		tempParallelHide.Add (new ActivateScript (this, false));
		tempParallelHide.Add (new ActivateGameObject(m_scoreText.gameObject, false));
		tempParallelHide.Add (new CopyPositionAction (m_scoreText.transform, m_owner.transform, false));
		m_hide.Add (new StopAction (m_show));
		m_hide.Add (new DelegateAction (OnDeactive));
		// Gives Update 0.5 s to ease the text toward the zero offset before the script and text
		// are switched off.
		m_hide.Add (new WaitAction (0.5f));
		m_hide.Add (tempParallelHide);
	}

	void Update(){
		Vector3 offset = positionOffset;
		Vector3 destination = m_owner.transform.position + offset;
		// Lerp clamps t to 1, so at very low frame rates the text lands straight on its
		// destination.
		m_scoreText.transform.position = Vector3.Lerp (m_scoreText.transform.position, destination, Time.deltaTime * followFactor );
	}

	void OnActive(){
		positionOffset = defaultOffset;
		m_scoreText.color = StyleManager.currentPalette.special;
	}

	void OnDeactive(){
		positionOffset = Vector3.zero;
	}

	public void UpdateScore( string score ){
		m_scoreText.text = score;
	}

	public Action TransitionToScore( string score ){
		return m_scoreText.GetDefaultTransition (score);
	}
	ActionParallelList m_show;
	public Action Show(){
		return m_show;
	}
	ActionList m_hide;
	public Action Hide(){
		return m_hide;
	}
}

} //end namespace
