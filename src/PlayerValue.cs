/*
 * Holds one double with the ticks of its last change, published through a lazily created
 * BehaviorSubject. The sync strategy is encoded into the storage key and decides how incoming
 * values merge. Latest compares ticks, while Minimum and Maximum compare only values. Saved data
 * is 16 Base64-encoded bytes of ticks and value. Until a value is set, merged or observed, reads
 * return the default and ToDataString returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UniRx;

public class PlayerValue : IPlayerDataEntry
{
    public enum SyncStrategy
    {
        Latest,
        Minimum,
        Maximum
    }

    private PlayerDataContainer mContainer;

    private string mKey;
    private string mKeyName;

    private long mTicks;
    private BehaviorSubject<double> mValue;

    private double mDefaultValue;
    private SyncStrategy mSyncStrategy;

    public PlayerValue(PlayerDataContainer container, string key, double defaultValue = 0, SyncStrategy syncStrategy = SyncStrategy.Latest)
    {
        mContainer = container;
        key = key.ToLower();
        mKeyName = key;
        mDefaultValue = defaultValue;
        mSyncStrategy = syncStrategy;

        // Example: key "Level" with Maximum becomes "v_max_level", and with Latest becomes
        // "v_level".
        if (mSyncStrategy == SyncStrategy.Minimum)
        {
            key = "v_min_" + key;
        }
        else if (mSyncStrategy == SyncStrategy.Maximum)
        {
            key = "v_max_" + key;
        }
        else
        {
            key = "v_" + key;
        }
        
        mKey = key;
        container.AddValue(this);
    }

    public string key { get { return mKey; } }

    public long ticks { get { return mTicks; } }

    public string keyName { get { return mKeyName; } }
    
    public double defaultValue { get { return mDefaultValue; } }

    public SyncStrategy syncStrategy { get { return mSyncStrategy; } }
    
    /// <summary>
    /// Observing creates the subject with the default and stamps the current ticks. From then on
    /// ToDataString emits data even though nothing was set.
    /// </summary>
    private void _EnsureDefaultValue()
    {
        if (mValue == null)
        {
            mValue = new BehaviorSubject<double>(mDefaultValue);
            mTicks = mContainer.deviceManager.GetTicks();
        }
    }
    
    /// <summary>
    /// Ticks always update, but subscribers are notified only when the value actually differs.
    /// </summary>
    private void SetValue(double value, long ticks)
    {
        if (mValue == null)
        {
            mValue = new BehaviorSubject<double>(value);
        }
        else if (mValue.Value != value)
        {
            mValue.OnNext(value);
        }

        mTicks = ticks;
    }

    /// <summary>
    /// The first value is taken whatever its ticks. Minimum and Maximum ignore ticks: with Maximum
    /// at 10, an incoming 7 is dropped even if newer. Latest accepts equal ticks, so the incoming
    /// value wins a tie.
    /// </summary>
    public void SyncValue(double value, long ticks)
    {
        if (mValue == null)
        {
            SetValue(value, ticks);
        }
        else if (mSyncStrategy == SyncStrategy.Minimum)
        {
            if (value < mValue.Value)
            {
                SetValue(value, ticks);
            }
        }
        else if (mSyncStrategy == SyncStrategy.Maximum)
        {
            if (value > mValue.Value)
            {
                SetValue(value, ticks);
            }
        }
        else
        {
            if (ticks >= mTicks)
            {
                SetValue(value, ticks);
            }
        }
    }

    public double Value
    {
        get
        {
            if (mValue == null)
            {
                return mDefaultValue;
            }
            
            return mValue.Value;
        }
        set
        {
            long ticks = mContainer.deviceManager.GetTicks();
            SetValue(value, ticks);
        }
    }

    /// <summary>
    /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public int ValueInt { get { return (int)Math.Round(Value); } }
    
    public long ValueLong { get { return (long)Math.Round(Value); } }

    public IObservable<double> AsObservable { get { _EnsureDefaultValue(); return mValue; } }
    
    /// <summary>
    /// DistinctUntilChanged suppresses repeats after rounding, e.g. 3.2 followed by 3.4 emits 3
    /// only once.
    /// </summary>
    public IObservable<int> IntAsObservable { get { return AsObservable.Select(v => (int)Math.Round(v)).DistinctUntilChanged(); } } 

    public IObservable<long> LongAsObservable { get { return AsObservable.Select(v => (long)Math.Round(v)).DistinctUntilChanged(); } }

    public void UpdateFromDataString(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        try
        {
            byte[] buffer = Convert.FromBase64String(data);
            if (buffer.Length >= 16)
            {
                long ticks = BitConverter.ToInt64(buffer, 0);
                double value = BitConverter.ToDouble(buffer, 8);

                // Negative ticks, NaN and infinities are rejected so they never reach SyncValue.
                if (ticks >= 0 &&
                    double.IsNaN(value) == false &&
                    double.IsInfinity(value) == false)
                {
                    // Incoming ticks are capped at this device's current ticks. A stored timestamp
                    // ahead of the local clock therefore cannot outrank later local writes under
                    // Latest.
                    SyncValue(value, Math.Min(ticks, mContainer.deviceManager.GetTicks()));
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public string ToDataString()
    {
        if (mValue == null)
        {
            return null;
        }
        
        byte[] buffer = new byte[16];
        Buffer.BlockCopy(BitConverter.GetBytes(mTicks), 0, buffer, 0, 8);
        Buffer.BlockCopy(BitConverter.GetBytes(Value), 0, buffer, 8, 8);
        
        return Convert.ToBase64String(buffer);
    }

    public string ToCloudString()
    {
        if (mValue != null)
        {
            // InvariantInfo keeps the decimal point independent of the device culture.
            return mValue.Value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        
        return null;
    }

    /// <summary>
    /// Does nothing if the value was never created. Otherwise it assigns the default through the
    /// setter, which stamps current ticks so the reset wins later Latest merges.
    /// </summary>
    public void ForceReset(HashSet<string> resetSet)
    {
        if (mValue == null)
        {
            return;
        }

        Value = mDefaultValue;
    }

    public void ApplyReset(HashSet<string> resetSet)
    {
    }
}
