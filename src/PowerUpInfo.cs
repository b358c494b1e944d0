/*
 * Describes one power-up as an unlockable: its id, price, icon, prefab and per-model anchor
 * transforms. Empty is a shared placeholder with empty ids, a price of 0 and no prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using EasyEditor;

[CreateAssetMenu]
public class PowerUpInfo : ScriptableObject, IUnlockable
{
	public static readonly IUnlockable Empty = new EmptyPowerup();

	public static readonly string ksItemIdPrefix = "powerups.";

	[System.Serializable]
	public class Anchor
	{
		public string name;
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
	}

	[System.Serializable]
	public class AnchorListForModel
	{
		public string modelId;
		public List<Anchor> anchors = new List<Anchor>();
	}

	public string id;
	public int unlockPrice;
	public Sprite icon;
	public GameObject powerUpPrefab;

	/// <summary>
	/// Marked read-only for the inspector; each entry pairs a model id with its named anchor
	/// transforms.
	/// </summary>
	[ReadOnly]
	public List<AnchorListForModel> anchorsForModels = new List<AnchorListForModel>();

	public string itemId
	{
		// The item id is the prefix plus the id, so an id of "magnet" gives "powerups.magnet".
		get { return ksItemIdPrefix + key; }
	}

	public string key
	{
		get { return id; }
	}
	
	public int price
	{
		get { return unlockPrice; }
	}

	public GameObject prefab
	{
		get { return powerUpPrefab; }
	}

	private class EmptyPowerup : IUnlockable
	{
		public string itemId
		{
			get { return string.Empty; }
		}
		
		public string key
		{
			get { return string.Empty; }
		}
		
		public int price
		{
			get { return 0; }
		}

		public GameObject prefab
		{
			get { return null; }
		}
	}
}
