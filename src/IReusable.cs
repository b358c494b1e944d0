/// <summary>
/// An object that Pool&lt;T&gt; hands out again; Reset is called when it goes back to the pool.
/// </summary>
public interface IReusable
{
  void Reset();
}
