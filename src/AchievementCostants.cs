/// <summary>
/// Holds achievement thresholds as static readonly long values, plus one string that maps cars to
/// achievement names. Numbered names are successive tiers of one achievement, and the values rise
/// with the number. This class only stores the values and contains no logic that reads them.
/// </summary>
public class AchievementCostants {
	
	#region Fields
	public static readonly long IceCones1=25;
	public static readonly long IceCones2=50;
	public static readonly long IceCones3=150;
	/// <summary>
	/// For example, the Vandal tiers go from 10,000,000 up to 800,000,000.
	/// </summary>
	public static readonly long Vandal1=10000000;
	public static readonly long Vandal2=50000000;
	public static readonly long Vandal3=200000000;
	public static readonly long Vandal4=400000000;
	public static readonly long Vandal5=800000000;
	public static readonly  long CrashMaster1=1000000;
	public static readonly  long CrashMaster2=5000000;
	public static readonly  long CrashMaster3=10000000;
	public static readonly  long CrashMaster4=30000000;
	public static readonly  long CrashMaster5=100000000;
	public static readonly  long SmashUp1=10;
	public static readonly  long SmashUp2=30;
	public static readonly  long SmashUp3=50;
	public static readonly  long SmashUp4=80;
	public static readonly  long SmashUp5=150;
	public static readonly  long SkyHigh=200;
	public static readonly  long SecretAgent=1000000;
	public static readonly  long JollyJumper1=10; 
	public static readonly  long JollyJumper2=30;
	public static readonly  long JollyJumper3=100;


	public static readonly  long HotPursuit=7;

	public static readonly  long Military1=30; 
	public static readonly  long Military2=50;
	public static readonly  long Military3=100;

	public static readonly  long SpeedTrap=10;
	public static readonly  long SafeTheForest=100;
	public static readonly  long RisingWaterLevels=100;

	/// <summary>
	/// Tokens are separated by spaces. A token ending in a colon starts a car's group, and the
	/// tokens after it, up to the next such token, are that car's achievements.
	/// </summary>
	public static readonly string AchievementsToCars="Coupe: BoostPro Unsmart Pickup: TNT IceTruck: FeedTheFish IceCream JollyJumper Tank: TankSmart Military"; //{Cardname: AchievementName1 AchviementName2 ... }
	#endregion
}
