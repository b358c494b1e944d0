/// <summary>
/// Marks a field with the merge strategy for its value; one per field.
/// </summary>
[System.Serializable]
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class SyncStrategyAttribute : System.Attribute {
    public SyncStrategyAttribute(PlayerValue.SyncStrategy strategy)
    {
        this.strategy = strategy;
    }

    public PlayerValue.SyncStrategy strategy { get; private set; }
}
