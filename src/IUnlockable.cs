/// <summary>
/// Something bought with coins: a car, a paint, wheels or a power-up.
/// </summary>
public interface IUnlockable {

	/// <summary>
	/// Id of the unlock in the player data, e.g. "powerups.magnet".
	/// </summary>
	string itemId { get; }

	string key { get; }

	/// <summary>
	/// Price in coins; zero or less means free.
	/// </summary>
	int price { get; }
}
