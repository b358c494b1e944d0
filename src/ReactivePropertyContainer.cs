/*
 * Base for data assets whose public fields are filled by reflection when the asset is enabled.
 * OnEnable first lets the subclass create its PlayerDataContainer. It then pairs each public field
 * with a non-public field of the same name plus an m_ prefix to get its default, and builds each
 * field of a recognized type. ReactiveProperty fields go through a registered PropertyContainer
 * and the subclass's factory overrides, while PlayerBalance, PlayerStatistic and PlayerValue
 * fields are bound to the data container. Local storage is loaded only after every field is bound,
 * and the cloud save provider is created last.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// ReactivePropertyContainer
//-----------------------------------------------------------------------------
public abstract class ReactivePropertyContainer<T> : ScriptableObject, IPropertyFactory where T : ReactivePropertyContainer<T>
{
	//---------------------------------------------------------------------
	// Members
	//---------------------------------------------------------------------
	protected PlayerDataContainer mDataContainer;
	/// <summary>
	/// Set only by subclasses that support cloud saving; it stays null otherwise.
	/// </summary>
	protected ICloudSaveProvider mCloudSaveProvider;
	/// <summary>
	/// One PropertyContainer per name, whether registered from a field in OnEnable or requested
	/// later by name.
	/// </summary>
	protected Dictionary<string, PropertyContainer> mProperties = new Dictionary<string, PropertyContainer>();
	/// <summary>
	/// Subscriptions added here are disposed in OnDisable.
	/// </summary>
	protected CompositeDisposable mDisposables = new CompositeDisposable();

	//---------------------------------------------------------------------
	// Methods
	//---------------------------------------------------------------------
	public virtual ReactiveProperty<long> CreateLongProperty(string key, long defaultValue)
	{
		// Every factory throws unless the subclass overrides it, so a field or Get*Property call
		// of an unsupported type fails when its property is created.
		throw new System.NotSupportedException();
	}
	
	public virtual ReactiveProperty<int> CreateIntProperty(string key, int defaultValue)
	{
		throw new System.NotSupportedException();
	}
	
	public virtual ReactiveProperty<bool> CreateBoolProperty(string key, bool defaultValue)
	{
		throw new System.NotSupportedException();
	}
	
	public virtual ReactiveProperty<string> CreateStringProperty(string key, string defaultValue)
	{
		throw new System.NotSupportedException();
	}

	public virtual ReactiveProperty<string[]> CreateStringArrayProperty(string key, string[] defaultValue)
	{
		throw new System.NotSupportedException();
	}

	//---------------------------------------------------------------------
	// Property Methods
	//---------------------------------------------------------------------
	public PropertyContainer[] AllProperties { get { return mProperties.Values.ToArray(); }}
	
	protected virtual void CreateDataContainer()
	{
	}
	
	protected virtual void CreateCloudSaveProvider()
	{
	}
	
	//---------------------------------------------------------------------
	// ScriptableObject Interface
	//---------------------------------------------------------------------
	private void OnEnable()
	{
		// Called first so the PlayerBalance, PlayerStatistic and PlayerValue branches below find a
		// container; when there is none, those fields are left unset.
		CreateDataContainer();

		// Non-public instance fields of T only supply defaults; the public fields are the ones
		// that get built.
		FieldInfo[] fields = typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
		FieldInfo[] publicFields = typeof(T).GetFields();
		
		Type reactivePropertyLongType = typeof(ReactiveProperty<long>);
		Type reactivePropertyIntType = typeof(ReactiveProperty<int>);
		Type reactivePropertyBoolType = typeof(ReactiveProperty<bool>);
		Type reactivePropertyStringArrayType = typeof(ReactiveProperty<string[]>);
		Type reactivePropertyStringType = typeof(ReactiveProperty<string>);
		Type playerBalanceType = typeof(PlayerBalance);
		Type playerStatisticType = typeof(PlayerStatistic);
		Type playerValueType = typeof(PlayerValue);
		Type syncStrategyAttributeType = typeof(SyncStrategyAttribute);
		
		Dictionary<string, FieldInfo> privateFields = new Dictionary<string, FieldInfo>();
		
		foreach (FieldInfo field in fields)
		{
			if (field.Name.StartsWith("m_"))
			{
				// The m_ prefix is removed, so m_Coins is stored under Coins and matched to the
				// public field Coins.
				privateFields.Add(field.Name.Substring(2), field);
			}
		}
		
		foreach (FieldInfo field in publicFields)
		{
			FieldInfo privateField;
			
			object defaultValue = null;
			
			// Field types are compared for equality, so a field whose type derives from a listed
			// type is not built.
			if (field.FieldType == reactivePropertyLongType)
			{
				// The default is used only when the private field has the matching type; otherwise
				// defaultValue stays null and the property falls back to 0, false, an empty string
				// or an empty array.
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(long))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				// AddProperty registers the field name, so a later GetLongProperty with that name
				// returns this same property.
				PropertyContainer prop = AddProperty(field.Name, PropertyContainer.ValueType.Long, defaultValue);
				field.SetValue(this, prop.Long);
			}
			else if (field.FieldType == reactivePropertyIntType)
			{	
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(int))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PropertyContainer prop = AddProperty(field.Name, PropertyContainer.ValueType.Int, defaultValue);
				field.SetValue(this, prop.Int);
			}
			else if (field.FieldType == reactivePropertyBoolType)
			{	
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(bool))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PropertyContainer prop = AddProperty(field.Name, PropertyContainer.ValueType.Bool, defaultValue);
				field.SetValue(this, prop.Bool);
			}
			else if (field.FieldType == reactivePropertyStringType)
			{	
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(string))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PropertyContainer prop = AddProperty(field.Name, PropertyContainer.ValueType.String, defaultValue);
				field.SetValue(this, prop.String);
			}
			else if (field.FieldType == reactivePropertyStringArrayType)
			{	
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(string[]))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PropertyContainer prop = AddProperty(field.Name, PropertyContainer.ValueType.StringArray, defaultValue);
				field.SetValue(this, prop.StringArray);
			}
			else if (field.FieldType == playerBalanceType && mDataContainer != null)
			{	
				// The default comes from a long m_ field, or is 0 when there is none.
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(long))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PlayerBalance balance = new PlayerBalance(mDataContainer, field.Name, defaultValue == null ? 0 : (long)defaultValue);
				field.SetValue(this, balance);
			}
			else if (field.FieldType == playerStatisticType && mDataContainer != null)
			{	
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(long))
				{
					defaultValue = privateField.GetValue(this);
				}
				
				PlayerStatistic statistic = new PlayerStatistic(mDataContainer, field.Name, defaultValue == null ? 0 : (long)defaultValue);
				field.SetValue(this, statistic);
			}
			else if (field.FieldType == playerValueType && mDataContainer != null)
			{
				if (privateFields.TryGetValue(field.Name, out privateField) && privateField.FieldType == typeof(double))
				{
					// PlayerValue defaults come only from a double field; a long m_ field with the
					// same name is ignored here.
					defaultValue = privateField.GetValue(this);
				}

				PlayerValue.SyncStrategy syncStrategy = PlayerValue.SyncStrategy.Latest;

				// The first SyncStrategy attribute sets the strategy; without one it stays Latest.
				object[] attrs = field.GetCustomAttributes(syncStrategyAttributeType, false);
				if (attrs != null && attrs.Length > 0)
				{
					SyncStrategyAttribute syncAttr = (SyncStrategyAttribute)attrs[0];
					syncStrategy = syncAttr.strategy;
				}

				PlayerValue value = new PlayerValue(mDataContainer, field.Name, defaultValue == null ? 0 : (double)defaultValue, syncStrategy);
				field.SetValue(this, value);
			}
		}
		
		if (mDataContainer != null)
		{
			// Loading runs after all fields are bound, so the stored data reaches the new
			// balances, statistics and values.
			mDataContainer.LoadFromLocalStorage();
		}
		
		// Created last, after local data is loaded.
		CreateCloudSaveProvider();
	}
	
	protected virtual void OnCloudSaveChanged(CloudSave save)
	{
	}

	private void OnDisable()
	{
		// Clear disposes every subscription added with AddTo(mDisposables) and leaves the
		// collection usable for new ones.
		mDisposables.Clear();
	}
	
	//---------------------------------------------------------------------
	// Public Methods
	//---------------------------------------------------------------------
	public void ResetAllValues()
	{
		// Each registered property is set back to its default first, and then the data container
		// resets its own values.
		foreach (var prop in mProperties.Values)
		{
			prop.ResetValue();
		}

		if (mDataContainer != null)
		{
			mDataContainer.Reset();
		}
	}
	
	//---------------------------------------------------------------------
	// Private Methods
	//---------------------------------------------------------------------
	public PropertyContainer GetProperty(string name)
	{
		PropertyContainer prop;
		// An unknown name gets an untyped container, and the first typed getter fixes its type.
		// For example, GetLongProperty("x") followed by GetBoolProperty("x") throws
		// InvalidCastException.
		if (!mProperties.TryGetValue(name, out prop))
		{
			prop = new PropertyContainer(this, name);
			mProperties.Add(name, prop);
		}

		return prop;
	}
	
	private PropertyContainer AddProperty(string name, PropertyContainer.ValueType type, object defaultValue)
	{
		PropertyContainer prop;
		// Each name is registered once; a second AddProperty for the same name throws, and so does
		// one for a name already created through GetProperty.
		if (!mProperties.TryGetValue(name, out prop))
		{
			prop = new PropertyContainer(this, name, type, defaultValue);
			mProperties.Add(name, prop);
		}
		else
		{
			throw new System.Exception("Property already added: " + name);
		}

		return prop;
	}
	
	public IObservable<long> GetBalance(string key)
	{
		// Throws when no data container was created, as in a subclass that keeps the empty
		// CreateDataContainer.
		return mDataContainer.GetBalance(key);
	}
	
	public ReactiveProperty<long> GetLongProperty(string name)
	{
		var prop = GetProperty(name);
		return prop.Long;
	}
	
	public ReactiveProperty<int> GetIntProperty(string name)
	{
		var prop = GetProperty(name);
		return prop.Int;
	}
	
	public ReactiveProperty<bool> GetBoolProperty(string name)
	{
		var prop = GetProperty(name);
		return prop.Bool;
	}
	
	public ReactiveProperty<string> GetStringProperty(string name)
	{
		var prop = GetProperty(name);
		return prop.String;
	}

	public ReactiveProperty<string[]> GetStringArrayProperty(string name)
	{
		var prop = GetProperty(name);
		return prop.StringArray;
	}
	
	public bool AddToSet(string arrayName, string toAdd)
	{
		// The key check runs before the set is read.
		PlayerVault.CheckKey(toAdd);
		
		var arrayProp = GetStringArrayProperty(arrayName);
		var array = arrayProp.Value;
		// A null array becomes a one-item array, and an absent value is appended into a new array
		// so the property sees a new reference and notifies; a value already present returns false
		// with no change.
		if (array == null)
		{
			arrayProp.Value = new string[] { toAdd };
			return true;
		}
		else if (!array.Contains(toAdd))
		{
			arrayProp.Value = array.Concat(new string[] { toAdd }).ToArray();
			return true;
		}
		
		return false;
	}
	
	public bool IsInSet(string key, string value)
	{
		string[] array = GetStringArrayProperty(key).Value;
		// A null array counts as not containing the value.
		return (array != null) && array.Contains(value);
	}
	
	public IObservable<bool> IsInSetAsObservable(string key, string value)
	{
		var arrayProp = GetStringArrayProperty(key);
		// ReactiveProperty emits its current value on subscribe, so the first result is the
		// present membership, followed by one result per assigned array.
		return arrayProp.Select(arr => arr != null && arr.Contains(value));
	}
	
	public void RemoveFromSet(string key, string value)
	{
		var arrayProp = GetStringArrayProperty(key);
		if (arrayProp.Value != null)
		{
			var valueAsList = new List<string>(arrayProp.Value);
			// List.Remove drops only the first match, and the array is reassigned only when
			// something was removed, so a missing value triggers no notification.
			if (valueAsList.Remove(value))
			{
				arrayProp.Value = valueAsList.ToArray();
			}
		}
	}
}
