/*
 * A two-option pop-up that asks to send anonymous statistics; accepting sets GameStats.sendStats
 * to true and denying sets it to false.
 */
using UnityEngine;

namespace flatHeroes
{
	public class PopUpMessageStatistics : PopUpMessageText {
		
		public PopUpMessageStatistics()
		{

		}

		public static PopUpMessageStatistics GenerateGameObject()
		{
			GameObject g = new GameObject();
			
			PopUpMessageStatistics p = g.AddComponent<PopUpMessageStatistics>();
			p.Init();
			
			return p;
		}
		
		public override void Init()
		{
			base.Init(Mode.TwoOptions);
			
			name = "Statistics message";
			
			title.text = "Hey!";
			textBody.text = "It would be great if the game could send anonymous statistics\nso we can make it more awesome!";
		}
		
		/// <summary>
		/// Runs when a hold on the accept button completes.
		/// </summary>
		protected override void OnAccept()
		{
			GameStats.sendStats = true;
		}
		
		protected override void OnDeny()
		{
			GameStats.sendStats = false;
		}
	}
}
