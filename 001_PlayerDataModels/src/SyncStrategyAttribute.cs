/// <summary>
/// Marks a method with the merge strategy for a value; one per method.
/// </summary>
[System.Serializable]
[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
public class SyncStrategyAttribute : System.Attribute {
    public SyncStrategyAttribute(PlayerValue.SyncStrategy strategy)
    {
        this.strategy = strategy;
    }

    public PlayerValue.SyncStrategy strategy { get; private set; }
}
