using System;
using UnityEngine;

/// <summary>
/// Serializable so it can be edited in the inspector.
/// </summary>
[System.Serializable]
public class CatalogItem
{
	public string		id;
}

/// <summary>
/// Has no behaviour yet; both callbacks are empty.
/// </summary>
public class StoreCatalog : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
