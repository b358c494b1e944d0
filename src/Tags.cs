using UnityEngine;

/// <summary>
/// Tag names; each must match a tag defined in the Unity project.
/// </summary>
public class Tags
{
	// dynamite tag, ie; dynamite placed
	public	static	readonly string	Dynamite	= "Dynamite";
	
	// Unity's coin tag
	public	static	readonly string	Coins	= "Coins";
	
	// Player's car
	public	static	readonly string	Car		= "Car";
	
	// Local player tag
	public	static	readonly string	Player	= "Player";
	
	// Useless bits of terrain
	public	static	readonly string	Decor	= "Decor";
	
	// Items the player can pick up
	public	static	readonly string	Collectable	= "Collectable";
	
	// static batched trees
	public	static	readonly string	TreeGroup	= "TreeGroup";
	
	// the game end sensor
	public	static	readonly string	Sensor = "Sensor";
	
	// GroundRoad, can be ramped
	public	static	readonly string	GroundRoad	= "GroundRoad";
	
	// terrain, can be ramped
	public	static	readonly string	Terrain		= "Terrain";
}
