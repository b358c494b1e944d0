/*
 * Keeps a single persistent instance that caches social profiles from Facebook and Game Center and
 * syncs achievements when the app resumes. GCProfile and FBProfile prefix ids with "gc" or "fb". A
 * Facebook picture is fetched lazily by a coroutine on the shared instance. GetSetOfFriends draws
 * at most five cached profiles, Facebook app users first, then Game Center friends, then other
 * Facebook friends. AuthenticateAndDo runs an action once the platform's local user is
 * authenticated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SocialManagerLegacy : MonoBehaviour {
    public class Profile : IProfile {
        protected string mId;
        protected string mName;
        protected string mNetwork;
        protected Texture2D mImage;

        public string id {
            get { return mId; }
        }

        public string name {
            get { return mName; }
        }

        public string network {
            get { return mNetwork; }
        }

        public Texture2D image {
            get { return mImage; }
        }

        /// <summary>
        /// Only Facebook profiles without an image download one. The coroutine runs on msInstance,
        /// so Awake must have set it.
        /// </summary>
        public void UpdateImage()
        {
            if (mNetwork != "fb" || mImage != null)
            {
                return;
            }
            
            msInstance.StartCoroutine(DoUpdateFacebookImage());
        }
        
        private IEnumerator DoUpdateFacebookImage()
        {
            // Strips the two-letter "fb" prefix that FBProfile adds, so the id "fb123" requests
            // the picture for "123".
            string uid = mId.Substring(2);
            string url = string.Format(FacebookProfilePictureUrl, uid);

            WWW www = new WWW(url);
            yield return www;
            
            Texture2D tex = www.texture;
            www.Dispose();
            // Only a 100 by 100 picture is kept; anything else, including a failed download's
            // texture, is destroyed, and the next UpdateImage retries.
            if (tex.width == FacebookProfilePictureSize && tex.height == FacebookProfilePictureSize)
            {
                mImage = tex;   
            }
            else
            {
                UnityEngine.Object.Destroy(tex);
            }
        }
    }

    public class GCProfile : Profile {
        /// <summary>
        /// The same "gc" prefix serves as the network name and as the start of every Game Center
        /// profile id.
        /// </summary>
        private static readonly string GCPrefix = "gc";

        protected UnityEngine.SocialPlatforms.IUserProfile mProfile;

        public GCProfile(UnityEngine.SocialPlatforms.IUserProfile profile)
        {
            mId = GCPrefix + profile.id;
            mName = profile.userName;
            mNetwork = GCPrefix;
            mImage = profile.image;
            mProfile = profile;
        }
    }

    public class FBProfile : Profile {
        private static readonly string FBPrefix = "fb";
         
        protected System.Collections.IDictionary mDict;
        
        public FBProfile(System.Collections.IDictionary dict)
        {
            // Reads the uid and first_name entries; the image stays null until UpdateImage
            // downloads it.
            mId = FBPrefix + dict.GetString("uid");
            mName = dict.GetString("first_name");
            mNetwork = FBPrefix;
            mDict = dict;
        }
    }

    public interface IProfile {
        string id { get; }
        string name { get; }
        string network { get; }
        Texture2D image { get; }
        
        void UpdateImage();
    }

    // get profile picture from Facebook Graph API
    public static readonly string FacebookProfilePictureUrl = "https://graph.facebook.com/{0}/picture?width=100&height=100";
    public static readonly int FacebookProfilePictureSize = 100;   
    
    /// <summary>
    /// The minimum number of real-time seconds between achievement syncs triggered by resuming.
    /// </summary>
    public static readonly float MinTimeBetweenSyncs = 90f;

    private static float msLastSyncTime = 0f;

    private static SocialManagerLegacy msInstance = null;
    
    protected IProfile mFbProfile = null;  // Typically cached on a session by session basis
    protected IProfile mGcProfile = null;  // Typically cached on a session by session basis
    
    protected List<IProfile> mFbOtherFriends = null;  // Typically cached on a session by session basis  
    protected List<IProfile> mFbAppUsers = null;  // Typically cached on a session by session basis
    protected List<IProfile> mGcFriends = null;  // Typically cached on a session by session basis

    private static System.Action msPostAuthenticateAction = null;

    public static SocialManagerLegacy Instance
    {
        get { return msInstance; }
    }
    
    void Awake()
    {
        // A later instance destroys its own GameObject, so only the first one survives scene
        // loads.
        if (msInstance != null)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        msInstance = this;
    }
    
    void Start()
    {
        // Skips the coroutine for a duplicate whose GameObject was destroyed in Awake.
        if (msInstance != this) return;
         
        StartCoroutine(DoStart());
    }
    
    /// <summary>
    /// Looks in result's "data" list for the entry whose "name" equals queryName and returns that
    /// entry's fql_result_set. Every other case returns a new empty list, so callers can iterate
    /// without a null check.
    /// </summary>
    private System.Collections.IList GetFqlResultSet(object result, string queryName)
    {
        System.Collections.IDictionary results = (result as System.Collections.IDictionary);
        if (results != null && results.Contains("data"))
        {
            System.Collections.IList dataList = (results["data"] as System.Collections.IList);
            if (dataList != null)
            {
                foreach (object data in dataList)
                {
                    System.Collections.IDictionary fqlResult = (data as System.Collections.IDictionary);
                    if (fqlResult.Contains("name") && queryName.Equals(fqlResult["name"]) && fqlResult.Contains("fql_result_set"))
                    {
                        System.Collections.IList fqlResultSet = (fqlResult["fql_result_set"] as System.Collections.IList);
                        if (fqlResultSet != null)
                        {
                            return fqlResultSet;
                        }
                    }
                }
            }
        }
        
        return new List<object>();
    }
    
    public static void AuthenticateAndDo(System.Action action)
    {
        // In the editor the action never runs.
        if (Application.isEditor) return;
        
        if (!Social.localUser.authenticated)
        {
            // While unauthenticated, the action runs only inside the callback and only on success;
            // after a failure it is dropped.
            Social.localUser.Authenticate(
            (bool success) => 
            {
                if (success && action != null)
                {
                    action();
                    // The lambda captures action, so clearing it stops a repeated callback from
                    // running the same action again.
                    action = null;
                }
            });
        }
        else if (action != null)
        {
            action();
            action = null;
        }
    }
    
    private IEnumerator DoStart()
    { 
        yield return null;
    }
         
    public List<IProfile> GetSetOfFriends()
    {
        // With 3 app users and 4 Game Center friends, the result holds the 3 app users plus the
        // first 2 friends; no other Facebook friends are added.
        const int kMaxUsers = 5;

        List<IProfile> users = new List<IProfile>();
        
        if (mFbAppUsers != null)
        {
            for (int i = 0; i < mFbAppUsers.Count && users.Count < kMaxUsers; ++i)
            {
                users.Add(mFbAppUsers[i]);
            }
        }
        if (mGcFriends != null)
        {
            for (int i = 0; i < mGcFriends.Count && users.Count < kMaxUsers; ++i)
            {
                users.Add(mGcFriends[i]);
            }
        }
        if (mFbOtherFriends != null)
        {
            for (int i = 0; i < mFbOtherFriends.Count && users.Count < kMaxUsers; ++i)
            {
                users.Add(mFbOtherFriends[i]);
            }
        }
        
        // Every returned profile is asked for its picture, but only Facebook profiles without one
        // start a download.
        foreach (IProfile profile in users)
        {
            profile.UpdateImage();
        }
        return users;
    }
    
    /// <summary>
    /// Submit the latest achievements and leaderboard scores to FB or GC
    /// </summary>
    void UpdateAchievements()
    {
        GameScene.UpdateCarAchievements();

        // OnApplicationPause compares against this timestamp.
        msLastSyncTime = Time.realtimeSinceStartup;
    }

    void OnApplicationPause(bool pause)
    {
        // Only a resume can sync; resuming 120 s after the last sync passes the 90 s threshold.
        if (pause)
            return;

        if (Time.realtimeSinceStartup - msLastSyncTime >= MinTimeBetweenSyncs)
        {
            UpdateAchievements();
        }
    }
}
