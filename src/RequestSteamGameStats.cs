/*
 * Fetches Steam store app details for the current app id and reports them through a shared
 * PetitionChecker. OnStart starts the web request and marks the petition Processing. Step is
 * polled until the download ends, then sets Succeeded or Failed and stores the parsed result.
 */
using System;
using lemon;
using UnityEngine;

public class RequestSteamGameStats : lemon.Action
{
    /// <summary>
    /// Field names mirror the JSON keys, because JsonUtility matches fields by name.
    /// </summary>
    [Serializable]
    public class Stats{
        [Serializable]
        public class GameData{

            public PriceOverview price_overview;

            [Serializable]
            public class PriceOverview{
                public string currency;
                public int initial;
                public int final;
                public float discount_percent;
		}
 

        }

        public bool success;
		public GameData data;
	}
	
    WWW m_postResult;
    PetitionChecker<Stats> m_petitionChecker;
	private string m_queryUrl = (Environment.GetEnvironmentVariable("STEAM_STORE_URL") ?? "http://127.0.0.1") + "/api/appdetails";
	public RequestSteamGameStats(PetitionChecker<Stats> petitionChecker)
	{
		m_petitionChecker = petitionChecker;
	}
	
	protected override void OnStart()
	{
		var appId = SteamManager.s_appID;
		var urlSuffix = "?appids=" + appId;
		m_postResult = new UnityEngine.WWW(m_queryUrl + urlSuffix);
		
		m_petitionChecker.state = PetitionChecker<Stats>.State.Processing;
    }

    protected override ActionStatus Step(){
		
		  if(!m_postResult.isDone){
              return ActionStatus.Started;
		  }
          if(m_postResult.error != null){
			  m_petitionChecker.state = PetitionChecker<Stats>.State.Failed;
		  }
		  else
		  {
			  // Succeeded is set before parsing and then changed to Failed if parsing throws or
			  // the reply reports success as false.
			  m_petitionChecker.state = PetitionChecker<Stats>.State.Succeeded;
			  // strip the object keyed by the app id so it is possible to deserialize
			   var replacedResult = m_postResult.text.Replace("{\"" + SteamManager.s_appID + "\":", string.Empty);
			   // For a reply `{"42":{"success":true}}`, the replace leaves `{"success":true}}`,
			   // and removing the character at Length-2 drops one closing brace, giving
			   // `{"success":true}`.
			   replacedResult = replacedResult.Remove(replacedResult.Length-2, 1);
     		   
			   try{
                  m_petitionChecker.result = JsonUtility.FromJson<Stats>(replacedResult);
                  if(!m_petitionChecker.result.success)
				  {
					  m_petitionChecker.state = PetitionChecker<Stats>.State.Failed;
				  }
			   }catch{
                  m_petitionChecker.state = PetitionChecker<Stats>.State.Failed;
			   }

		  }
        return ActionStatus.Stopped;

    }
}
