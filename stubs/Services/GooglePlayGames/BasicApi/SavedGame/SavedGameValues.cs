// Stand-in for GooglePlayGames.BasicApi.SavedGame's SavedGameRequestStatus and SavedGameMetadataUpdate (+Builder).
namespace GooglePlayGames.BasicApi.SavedGame
{
  public enum SavedGameRequestStatus
  {
    Success = 1,
    InternalError = -2,
    AuthenticationError = -3,
    BadInputError = -4
  }

  /// <summary>Changes to a saved game's description and the like; the stand-in keeps none of them.</summary>
  public struct SavedGameMetadataUpdate
  {
    public class Builder
    {
      public SavedGameMetadataUpdate Build()
      {
        return new SavedGameMetadataUpdate();
      }
    }
  }
}
