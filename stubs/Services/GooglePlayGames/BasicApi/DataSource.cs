// Stand-in for GooglePlayGames.BasicApi.DataSource (where a saved game is read from; the stand-in has one copy).
namespace GooglePlayGames.BasicApi
{
  public enum DataSource
  {
    ReadCacheOrNetwork = 0,
  }
}
