/*
 * Holds build-wide publishing settings on one scene component that other code reads through
 * Publishing.Get, such as the content flag that selects the demo level folders. Because of
 * ExecuteInEditMode, OnEnable also runs in the editor, so the instance and version label are set
 * there too. PublishingComponents adds a TestEventManager at start when the content is TestEvent.
 */
using UnityEngine;
using System;

using lemon.tutorial;
using lemon;



namespace flatHeroes
{
    [ExecuteInEditMode]
    public class Publishing : MonoBehaviour
    {
        #region enumerators
        public enum Build
        {
            Development,
            Final,
            AddNoob,
        }
        
        public enum Content
        {
			Complete,
            TestEvent,
            Demo,
        }                
        
        public enum Distribution
        {
            Stable,
            SurvivalDemo,
            Alpha,
            Beta,
        }
        #endregion

        [Serializable]
        public struct PublishingDate
        {
            public int day;
            public int month;
            public int year;
        }

        #region published members
        [Header("settings")]
        public Build build;
        public Content content;
        public Distribution distribution;
        public bool allowUseKeyboard;
        public bool betaMessage = false;

        public bool expiryDate;
        public PublishingDate expirationDate;
        /// <summary>
        /// Built from the day, month and year fields; DateTime throws ArgumentOutOfRangeException
        /// when they form no valid date, for example month 13.
        /// </summary>
        public DateTime limitDate
        {
            get
            {
                return new DateTime(expirationDate.year, expirationDate.month, expirationDate.day);
            }
        }

        [Header("version")]
        public float versionNumber;
        public string versionCode;

        [Header("content")]
        public bool modesUnlocked = false;
        public bool palletesUnlocked = false;
        public bool levelsUnlocked = false;

        [Header("analytics")]
        public bool allowSendStats = true;
        #endregion
        
        #region hidden members
        GUIText m_versionTextInfo;
        #endregion

        #region singleton management
        static Publishing ms_instance;
        
        public static Publishing Get()
        {
            return ms_instance;
        }
        
        void OnEnable()
        {
            ms_instance = this;
            // Looks for a GUIText on this object or its children to show the version.
            m_versionTextInfo = GetComponentInChildren(typeof(GUIText)) as GUIText;
            if (m_versionTextInfo != null)
            {
                // The label stays active only for the Alpha and Beta distributions.
                m_versionTextInfo.gameObject.SetActive(distribution != Distribution.Stable && distribution != Distribution.SurvivalDemo);

                // For example, Beta with 1.25 and code "b" gives "Beta 1.25b"; the "0.###" format
                // keeps at most three decimals.
                m_versionTextInfo.text = distribution.ToString()+" "+ versionNumber.ToString ("0.###") + versionCode;

                // betaMessage turns the label on and replaces its text with an "alpha" prefix,
                // whatever the distribution.
                if(Get().betaMessage)
                {
                    m_versionTextInfo.gameObject.SetActive(true);
                    m_versionTextInfo.text = "alpha "+ versionNumber.ToString ("0.###") + versionCode;
                }
                    
            }
        }
    #endregion
    }
    
    public class PublishingComponents : MonoBehaviour
    {
        void Start()
        {
            // Publishing's OnEnable must have run before this Start, since Get is read directly.
            if(Publishing.Get().content == Publishing.Content.TestEvent)
            {
                gameObject.AddComponent<TestEventManager>();
            }
        }
    }
}
