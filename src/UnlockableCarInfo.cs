/*
 * Describes a car as an unlockable asset with colour materials that can each be unlocked
 * separately. OnEnable wraps the serialized materials once into CarMaterial objects, and OnDisable
 * drops them. The lookup methods call OnEnable themselves, so the wrappers exist before they are
 * searched.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Serialization;

public class UnlockableCarInfo : ScriptableObject, IUnlockable {

	#region Inner Classes

	[Serializable]
	public class SerializedCarMaterial {
		public string		key;
		public int			price;
		public Texture		texture;
		public Color		primaryColor = new Color(1, 1, 1, 1);
		public Color		secondaryColor = new Color(1, 1, 1, 1);
	}

	public class CarMaterial : IUnlockable {

		#region Fields

		private string						mItemIdPrefix;
		private SerializedCarMaterial		mMaterial;

		#endregion

		#region Constructors

		public CarMaterial (string itemIdPrefix, SerializedCarMaterial material) {
			mItemIdPrefix = itemIdPrefix;
			mMaterial = material;
		}

		#endregion

		#region Properties

		/// <summary>
		/// For a model named Coupe and a key of red, this gives "cars.Coupe.colors.red".
		/// </summary>
		public string						itemId { get { return mItemIdPrefix + key; } }
		public string						key { get { return mMaterial.key; } }
		public int							price { get { return mMaterial.price; } }
		public SerializedCarMaterial		material { get { return mMaterial; } }

		#endregion
	}

	#endregion

	#region Fields

	public static readonly string ksItemIdPrefix = "cars.";

	[EasyEditor.Inspector(group = "Basic Settings")]
	public string				modelName;
	public int					unlockPrice;
	public bool					blackOut = false;

	[SerializeField]
	[FormerlySerializedAs("materials")]
	[EasyEditor.Inspector(group = "Materials")]
	private SerializedCarMaterial[] m_SerializedMaterials;
	private CarMaterial[] mMaterials = null;

	#endregion

	#region Properties

	public CarMaterial[] materials {
		get {
			return mMaterials;
		}
	}

	#endregion

	#region ScriptableObject

	private void OnEnable() {
		// If the wrappers are already built, this returns early, so repeated calls keep the same
		// instances.
		if (mMaterials != null) return;

		string colorGroupKey = "cars." + modelName + ".colors.";
		if (m_SerializedMaterials != null) {
			mMaterials = m_SerializedMaterials.Select(mat => new CarMaterial(colorGroupKey, mat)).ToArray();
		}
	}

	private void OnDisable() {
		mMaterials = null;
	}

	#endregion

	#region Interface

	/// <summary>
	/// Performs a linear search by exact key. It returns null for a null or empty key, or when
	/// nothing matches.
	/// </summary>
	public CarMaterial GetMaterial (string key) {
		if (string.IsNullOrEmpty(key))
			return null;

		OnEnable(); // Because on awake isn't called on editor

		for (int i = 0; i < mMaterials.Length; ++i) {
			if (mMaterials[i].key == key)
				return mMaterials[i];
		}
		return null;
	}

	/// <summary>
	/// When the key matches nothing, this falls back to the first material.
	/// </summary>
	public CarMaterial GetMaterialOrDefault (string key) {
		OnEnable(); // Because on awake isn't called on editor

		CarMaterial mat = GetMaterial(key);
		if (mat == null && mMaterials.Length > 0)
			mat = mMaterials[0];

		return mat;
	}

	#endregion

	#region IUnlockable Implementation

	/// <summary>
	/// A car's own id is "cars." plus modelName, which keeps it apart from the
	/// "cars.&lt;modelName&gt;.colors." ids of its colours.
	/// </summary>
	public string itemId {
		get { return ksItemIdPrefix + key; }
	}

	public string key {
		get { return modelName; }
	}

	public int price {
		get { return unlockPrice; }
	}

	#endregion
}
