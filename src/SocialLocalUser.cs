using UnityEngine.SocialPlatforms;

/// <summary>
/// The player as seen by the games service when the user was published; Empty stands for nobody
/// signed in.
/// </summary>
public class SocialLocalUser
{
	public static readonly SocialLocalUser Empty = new SocialLocalUser(null);
	
	private bool mAuthenticated;
	
	public SocialLocalUser(ILocalUser localUser)
	{
		mAuthenticated = (localUser != null) && localUser.authenticated;
	}
	
	public bool authenticated { get { return mAuthenticated; } }
}
