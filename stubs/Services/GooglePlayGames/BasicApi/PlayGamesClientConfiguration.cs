// Stand-in for GooglePlayGames.BasicApi.PlayGamesClientConfiguration (+Builder): the settings handed to PlayGamesPlatform.
namespace GooglePlayGames.BasicApi
{
  public struct PlayGamesClientConfiguration
  {
    readonly bool mEnableSavedGames;

    PlayGamesClientConfiguration(Builder builder)
    {
      mEnableSavedGames = builder.mEnableSavedGames;
    }

    internal bool EnableSavedGames { get { return mEnableSavedGames; } }

    /// <summary>
    /// This stub's Builder offers only EnableSavedGames; the real one has more options.
    /// </summary>
    public class Builder
    {
      internal bool mEnableSavedGames;

      public Builder EnableSavedGames()
      {
        mEnableSavedGames = true;
        return this;
      }

      public PlayGamesClientConfiguration Build()
      {
        return new PlayGamesClientConfiguration(this);
      }
    }
  }
}
