/// <summary>
/// A floating damage number (its text is the EasyFontTextMesh on the same object), pooled by
/// DamageIndicatorManager.
/// </summary>
public class DamageIndicator : PoolableUnityObject
{
}
