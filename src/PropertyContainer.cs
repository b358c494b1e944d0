//---------------------------------------------------------------------
// PropertyContainer.cs
//
// Implementation of the PropertyContainer class.
//---------------------------------------------------------------------
using System;
using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// IPropertyFactory
//-----------------------------------------------------------------------------
public interface IPropertyFactory
{
	/// <summary>
	/// PropertyContainer calls exactly one of these, chosen by its type, passing its key and its
	/// default or 0, false, an empty string or an empty array.
	/// </summary>
	ReactiveProperty<long> CreateLongProperty(string key, long defaultValue);
	ReactiveProperty<int> CreateIntProperty(string key, int defaultValue);
	ReactiveProperty<bool> CreateBoolProperty(string key, bool defaultValue);
	ReactiveProperty<string> CreateStringProperty(string key, string defaultValue);
	ReactiveProperty<string[]> CreateStringArrayProperty(string key, string[] defaultValue);
}

//-----------------------------------------------------------------------------
// PropertyContainer
//-----------------------------------------------------------------------------
public class PropertyContainer
{
	public enum ValueType
	{
		/// <summary>
		/// Undefined means no typed accessor has been used yet and no property has been created.
		/// </summary>
		Undefined = 0,
		Long,
		Int,
		Bool,
		String,
		StringArray
	};

	//---------------------------------------------------------------------
	// Members
	//---------------------------------------------------------------------
	private IPropertyFactory mFactory;
	private string mKey;
	private ValueType mType;

	/// <summary>
	/// Holds the ReactiveProperty built by the factory, boxed as object and cast back by the
	/// accessors.
	/// </summary>
	private object mValue;
	/// <summary>
	/// Must be boxed as the exact type of the property: a boxed int given for a Long property makes
	/// the unboxing cast throw InvalidCastException.
	/// </summary>
	private object mDefaultValue;
	
	//---------------------------------------------------------------------
	// Constructor
	//---------------------------------------------------------------------
	public PropertyContainer(IPropertyFactory factory, string key)
	{
		// Leaves the type and the default unset, so the first typed accessor fixes the type and
		// the factory gets 0, false, an empty string or an empty array as the default.
		mFactory = factory;
		mKey = key;
		mType = ValueType.Undefined;
		mValue = null;
	}
	
	public PropertyContainer(IPropertyFactory factory, string key, ValueType type, object defaultValue = null)
	{
		mFactory = factory;
		mKey = key;
		mType = ValueType.Undefined;
		mValue = null;
		mDefaultValue = defaultValue;
		// The type is fixed and the property created here, so the factory is called during
		// construction.
		AssertValueType(type);
	}

	//---------------------------------------------------------------------
	// Static Methods
	//---------------------------------------------------------------------
	public static string GetTypeString(ValueType type)
	{
		// These names appear in the type mismatch message.
		switch (type)
		{
		case ValueType.Bool: return "bool";
		case ValueType.Long: return "long";
		case ValueType.Int: return "int";
		case ValueType.String: return "string";
		case ValueType.StringArray: return "string[]";
		default: return "undefined";
		}
	}

	//---------------------------------------------------------------------
	// Properties
	//---------------------------------------------------------------------
	public string Key { get { return mKey; } }
	public string TypeString { get { return GetTypeString(mType); } }
	
	//---------------------------------------------------------------------
	// Private Methods
	//---------------------------------------------------------------------
	private void AssertValueType(ValueType type)
	{
		// The first call fixes the type for good and asks the factory for one property of that
		// type; later calls only check it. For example, after Long fixes the type, reading Bool
		// throws InvalidCastException naming long and bool.
		if (mType == ValueType.Undefined)
		{
			mType = type;
			
			if (mType == ValueType.Long)
			{
				var newValue = mFactory.CreateLongProperty(mKey, mDefaultValue == null ? 0 : (long)mDefaultValue);
				mValue = newValue;
			}
			else if (mType == ValueType.Int)
			{
				var newValue = mFactory.CreateIntProperty(mKey, mDefaultValue == null ? 0 : (int)mDefaultValue);
				mValue = newValue;
			}
			else if (mType == ValueType.Bool)
			{
				var newValue = mFactory.CreateBoolProperty(mKey, mDefaultValue == null ? false : (bool)mDefaultValue);
				mValue = newValue;
			}
			else if (mType == ValueType.String)
			{
				var newValue = mFactory.CreateStringProperty(mKey, mDefaultValue == null? string.Empty : (string)mDefaultValue);
				mValue = newValue;
			}
			else if (mType == ValueType.StringArray)
			{
				var newValue = mFactory.CreateStringArrayProperty(mKey, mDefaultValue == null? new string[0] : (string[])mDefaultValue);
				mValue = newValue;
			}
		}
		else if (mType != type)
		{
			throw new System.InvalidCastException(string.Format(
				"Error while accessing property '{0}': property is of type {1}, expected {2}",
				mKey, GetTypeString(mType), GetTypeString(type)));
		}
	}
	
	public void ResetValue()
	{
		// Writes the default into the existing property, so its subscribers are notified; a
		// container whose type is still Undefined is left unchanged.
		if (mType == ValueType.Long)
		{
			Long.Value = mDefaultValue == null ? 0 : (long)mDefaultValue;
		}
		else if (mType == ValueType.Int)
		{
			Int.Value = mDefaultValue == null ? 0 : (int)mDefaultValue;
		}
		else if (mType == ValueType.Bool)
		{
			Bool.Value = mDefaultValue == null ? false : (bool)mDefaultValue;
		}
		else if (mType == ValueType.String)
		{
			String.Value = mDefaultValue == null ? string.Empty : (string)mDefaultValue;
		}
		else if (mType == ValueType.StringArray)
		{
			// A non-null default array is assigned as the same instance each time, not a copy.
			StringArray.Value = mDefaultValue == null ? new string[] {} : (string[])mDefaultValue;
		}
	}
	
	//---------------------------------------------------------------------
	// Accessor Methods
	//---------------------------------------------------------------------
	public ReactiveProperty<long> Long
	{
		// Every accessor goes through AssertValueType, so the first one read creates the property
		// and any later read of another type throws.
		get { AssertValueType(ValueType.Long); return (ReactiveProperty<long>)mValue; }
	}
	
	public long LongValue 
	{
		get { return Long.Value; }
		set { Long.Value = value; }
	}
	
	public ReactiveProperty<int> Int
	{
		get { AssertValueType(ValueType.Int); return (ReactiveProperty<int>)mValue; }
	}
	
	public int IntValue 
	{
		get { return Int.Value; }
		set { Int.Value = value; }
	}
	
	public ReactiveProperty<bool> Bool
	{
		get { AssertValueType(ValueType.Bool); return (ReactiveProperty<bool>)mValue; }
	}
	
	public bool BoolValue
	{
		get { return Bool.Value; }
		set { Bool.Value = value; }
	}
	
	public ReactiveProperty<string> String
	{
		get { AssertValueType(ValueType.String); return (ReactiveProperty<string>)mValue; }
	}
	
	public string StringValue
	{
		get { return String.Value; }
		// Null is stored as an empty string, so this setter never makes the value null.
		set { if (value != null) String.Value = value; else String.Value = string.Empty; }
	}
	
	public ReactiveProperty<string[]> StringArray
	{
		get { AssertValueType(ValueType.StringArray); return (ReactiveProperty<string[]>)mValue; }
	}
	
	public string[] StringArrayValue
	{
		get { return StringArray.Value; }
		// Null becomes an empty array in the same way.
		set { if (value != null) StringArray.Value = value; else StringArray.Value = new string[] {}; }
	}
}
