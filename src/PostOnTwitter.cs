/*
 * Runs a PIN-based Twitter authorization and posting flow from one scene component. Awake
 * registers the instance for Get and restores saved credentials from PlayerPrefs. Without them,
 * RequestAccess fetches a request token and opens the authorization page, and EnterPIN trades the
 * user's PIN for an access token that is saved to PlayerPrefs. After that, TweetMessage and
 * GetFollowingUsers use the token. Each request sets the state to WaitingForResponse and runs as a
 * coroutine, and its callback moves the state to NeedsPIN or CanTweet, or back to NeedsAccess.
 */
using UnityEngine;
using SocialIntegration;
using SocialIntegration.Twitter;

public class PostOnTwitter : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake; Get returns null before any instance has woken.
    /// </summary>
    private static PostOnTwitter ms_instance = null;
    
    /// <summary>
    /// NeedsAccess is 0, so a new component starts there until saved credentials or a callback
    /// change the state.
    /// </summary>
    public enum State
    {
        NeedsAccess = 0,
        NeedsPIN,
        WaitingForResponse,
        CanTweet
    }
    
    private const string PLAYER_PREFS_TWITTER_USER_ID = "TwitterUserID";
    private const string PLAYER_PREFS_TWITTER_USER_SCREEN_NAME = "TwitterUserScreenName";
    private const string PLAYER_PREFS_TWITTER_USER_TOKEN = "TwitterUserToken";
    private const string PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET = "TwitterUserTokenSecret";
    
    /// <summary>
    /// Set only by a successful OnRequestTokenCallback; EnterPIN reads its Token, so it belongs
    /// after the state has reached NeedsPIN.
    /// </summary>
    private RequestTokenResponse m_RequestTokenResponse;
    /// <summary>
    /// Holds the user's token pair, either restored from PlayerPrefs or replaced by a successful
    /// access-token callback, and is passed unchanged to every posting call.
    /// </summary>
    private AccessTokenResponse m_AccessTokenResponse;

    private string m_appConmsumerKey = "YOUR_CONSUMER_KEY";
    private string m_appConsumerSecret = "YOUR_CONSUMER_SECRET";

    public string userID;
    public string userHandle;

    private State m_currentState;
    public State currentState
    {
        get
        {
            return m_currentState;
        }
    }

    void Awake() 
    {
        ms_instance = this;
        ms_instance.Init();
    }

    //-------------------------------------------------
    public static PostOnTwitter Get()
    {
        return ms_instance;
    }
    
    //-------------------------------------------------
    void Init()
    {
        LoadTwitterUserInfo(true);
    }
    
    //-------------------------------------------------
    public void ResetState()
    {
        m_currentState = State.NeedsAccess;
    }

    //-------------------------------------------------
    public void RequestAccess()
    {
        m_currentState = State.WaitingForResponse;
        StartCoroutine( API.GetRequestToken(m_appConmsumerKey, m_appConsumerSecret, OnRequestTokenCallback) );
    }

    //-------------------------------------------------
    public void EnterPIN(string userPin)
    {
        m_currentState = State.WaitingForResponse;
        StartCoroutine( API.GetAccessToken(m_appConmsumerKey, m_appConsumerSecret, m_RequestTokenResponse.Token, userPin, OnAccessTokenCallback) );
    }

    //-------------------------------------------------
    public void TweetMessage(string message, Texture2D texture, lemon.PetitionChecker<int> petitionChecker)
    {
        // A null checker is replaced by a new one built with 0, so the API call always receives an
        // instance.
        if (petitionChecker == null)
        {
            petitionChecker = new lemon.PetitionChecker<int>(0);
        }

       m_currentState = State.WaitingForResponse;
       StartCoroutine( API.PostTweet(message, texture,  m_appConmsumerKey, m_appConsumerSecret, m_AccessTokenResponse, petitionChecker, OnPostTweet) );
    }

    /// <summary>
    /// Works like the texture overload but sends an already encoded asset string.
    /// </summary>
    public void TweetMessage(string message, string encodedAsset, lemon.PetitionChecker<int> petitionChecker)
    {
        if(petitionChecker == null) 
        {
            petitionChecker = new lemon.PetitionChecker<int>(0);
        }

        m_currentState = State.WaitingForResponse;
        StartCoroutine( API.PostTweet(message, encodedAsset,  m_appConmsumerKey, m_appConsumerSecret, m_AccessTokenResponse, petitionChecker, OnPostTweet) );

    }

    public void GetFollowingUsers()
    {
        m_currentState = State.WaitingForResponse;
        // Reuses OnPostTweet as its callback, so success sets CanTweet and failure resets the
        // state to NeedsAccess, as a failed post does.
        StartCoroutine( API.GetFollowingUsers( m_appConmsumerKey, m_appConsumerSecret, m_AccessTokenResponse, OnPostTweet) );


    }
    
    //-------------------------------------------------
    void LoadTwitterUserInfo(bool loadPlayerPrefs)
    {
        // The response starts empty, so when loadPlayerPrefs is false the check below fails and
        // the state is left as it was.
        m_AccessTokenResponse = new AccessTokenResponse();
        if( loadPlayerPrefs )
        {
            // Missing PlayerPrefs keys read as empty strings, so on a first run the check below
            // fails and the state stays NeedsAccess.
            m_AccessTokenResponse.UserId     = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_ID);
            m_AccessTokenResponse.ScreenName = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME);
            m_AccessTokenResponse.Token        = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN);
            m_AccessTokenResponse.TokenSecret  = PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET);
        }
        
        // The user counts as logged in when the token, screen name and secret are all non-empty;
        // the state becomes CanTweet without contacting the service.
        if( !string.IsNullOrEmpty (m_AccessTokenResponse.Token)        && 
            !string.IsNullOrEmpty (m_AccessTokenResponse.ScreenName)   &&
            !string.IsNullOrEmpty (m_AccessTokenResponse.Token)        && 
            !string.IsNullOrEmpty (m_AccessTokenResponse.TokenSecret)   )
        {
            Debug.Log ("LoadTwitterUserInfo - succeeded (" + m_AccessTokenResponse.ScreenName + ")");

            userID = m_AccessTokenResponse.UserId;
            userHandle = m_AccessTokenResponse.ScreenName;
            m_currentState = State.CanTweet ;
        }
    }
    
    //-------------------------------------------------
    void OnRequestTokenCallback (bool success, RequestTokenResponse response)
    {
        if( success )
        {
            string txt = "OnRequestTokenCallback - succeeded";
            txt += "\n    Token : "  + response.Token;
            Debug.Log (txt);
            m_RequestTokenResponse = response;
            // Opens the page where the user obtains the PIN for EnterPIN; NeedsPIN marks that
            // EnterPIN is the expected next call.
            API.OpenAuthorizationPage(response.Token);
            m_currentState = State.NeedsPIN;
        }
        else
        {
            m_currentState = State.NeedsAccess;
            Debug.Log("OnRequestTokenCallback - failed.");
        }
    }
    
    //-------------------------------------------------
    void OnAccessTokenCallback (bool success, AccessTokenResponse response)
    {
        if (success)
        {
            string txt = "OnAccessTokenCallback - succeeded";
            txt += "\n    UserId : "  + response.UserId;
            txt += "\n    ScreenName : " + response.ScreenName;
            Debug.Log (txt);
            
            m_AccessTokenResponse = response;
            
            userID = response.UserId;
            userHandle = response.ScreenName;
            
            // Saving these four values lets LoadTwitterUserInfo restore the session on the next
            // launch without a new PIN.
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_ID, userID);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME, userHandle);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN, response.Token);
            PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET, response.TokenSecret);
            m_currentState = State.CanTweet;
        }
        else
        {
            m_currentState = State.NeedsAccess;
            Debug.Log("OnAccessTokenCallback - failed.");
        }
    }
    
    //-------------------------------------------------
    void OnPostTweet(bool success)
    {
        // A failed post drops the state back to NeedsAccess, so the user must authorize again
        // before tweeting.
        if(success)
            m_currentState = State.CanTweet;
        else
            ResetState();
        
        Debug.Log("OnPostTweet - " + (success ? "succedded." : "failed.") );
    }
}
