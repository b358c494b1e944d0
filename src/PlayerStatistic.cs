/*
 * Tracks a numeric balance split into buckets, each with its own credits and last-change ticks,
 * and exposes their sum as an observable total. Local changes go into the bucket named by the
 * container's device id, while a bucket with an empty id holds the start balance. Saved or remote
 * data is merged per bucket, and the newer-or-equal ticks win. Serialization is a comma-separated
 * list of id and Base64 payload pairs. Reset removes every named bucket and records its id, so
 * other copies can drop the same ids through ApplyReset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UniRx;

public class PlayerStatistic : IPlayerDataEntry
{
    public class Bucket
    {
        public string bucketId;
        public long ticks;
        public long credits;

        public Bucket(string bucketId, long ticks, long credits)
        {
            this.bucketId = bucketId;
            this.ticks = ticks;
            this.credits = credits;
        }

        /// <summary>
        /// Packs ticks into bytes 0-7 and credits into bytes 8-15 in machine byte order. The 16
        /// bytes become 24 Base64 characters, which UpdateFromDataString reads back at the same
        /// offsets.
        /// </summary>
        public string GetDataString()
        {
            byte[] bytes = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(ticks), 0, bytes, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(credits), 0, bytes, 8, 8);
            return Convert.ToBase64String(bytes);
        }
    }

    private PlayerDataContainer mContainer;
    
    private string mKey;
    private string mKeyName;
    
    private long mStartBalance;
    private Bucket mStartBucket;
    
    private List<Bucket> mBuckets = new List<Bucket>();

    private BehaviorSubject<long> mTotal;

    public PlayerStatistic(PlayerDataContainer container, string key, long startBalance)
    {
        mContainer = container;
        // The key is lower-cased before both names are built, e.g. "Coins" gives keyName "coins"
        // and key "s_coins".
        key = key.ToLower();
        mKeyName = key;
        mKey = "s_" + key;
        mStartBalance = startBalance;
        container.AddStatistic(this);
    }

    private static bool IsValidBucketId(string bucketId)
    {
        return bucketId != null && bucketId.Contains(",") == false;
    }
    
    #region IPlayerDataEntry implementation

    public string key { get { return mKey; } }

    public string keyName { get { return mKeyName; } }

    public IEnumerable<Bucket> buckets { get { return mBuckets; } }
    
    private Bucket GetBucket(string bucketId)
    {
        for (int i = 0, c = mBuckets.Count; i < c; ++i)
        {
            if (mBuckets[i].bucketId == bucketId)
            {
                return mBuckets[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns an existing bucket unchanged, so ticks and credits only seed a newly created bucket.
    /// </summary>
    private Bucket CreateOrGetBucket(string bucketId, long ticks, long credits)
    {
        Bucket bucket = GetBucket(bucketId);
        if (bucket != null)
        {
            return bucket;
        }

        bucket = new Bucket(bucketId, ticks, credits);
        mBuckets.Add(bucket);

        return bucket;
    }

    /// <summary>
    /// A null id means the local device bucket, created on demand. A named bucket must already
    /// exist, because merging data is the only way to create one.
    /// </summary>
    private Bucket GetActiveBucket(string bucketId)
    {
        if (bucketId == null)
        {
            Bucket bucket = CreateOrGetBucket(mContainer.deviceId, 0, 0);
            return bucket;
        }
        
        Bucket result = GetBucket(bucketId);
        if (result == null)
        {
            throw new Exception("Bucket not found: " + bucketId);
        }
        
        return result;
    }

    private long GetTotalBalance()
    {
        long sum = 0;

        for (int i = 0, c = mBuckets.Count; i < c; ++i)
        {
            Bucket bucket = mBuckets[i];
            sum += bucket.credits;
        }

        return sum;
    }

    /// <summary>
    /// The first call creates the start bucket before summing, so the start balance is in the
    /// initial total. Later calls emit only when the sum changed.
    /// </summary>
    private void UpdateTotalBalance()
    {
        if (mTotal == null)
        {
            mStartBucket = CreateOrGetBucket(string.Empty, 0, mStartBalance);
        }
        
        long total = GetTotalBalance();
        
        if (mTotal == null)
        {
            mTotal = new BehaviorSubject<long>(total);
        }
        else if (mTotal.Value != total)
        {
            mTotal.OnNext(total);
        }
    }

    /// <summary>
    /// Created lazily on first access, so subscribers always receive the current sum including the
    /// start balance.
    /// </summary>
    public BehaviorSubject<long> Total
    {
        get
        {
            if (mTotal == null)
            {
                UpdateTotalBalance();
            }
            
            return mTotal;
        }
    }

    public long TotalValue
    {
        get
        {
            if (mTotal == null)
            {
                UpdateTotalBalance();
            }
            
            return mTotal.Value;
        }
    }

    public void AddAmount(long amount, string bucketId = null)
    {
        // Zero returns early, so the bucket's ticks are not advanced for a no-op.
        if (amount == 0)
        {
            return;
        }

        Bucket bucket = GetActiveBucket(bucketId);
        // A negative amount subtracts. A bucket whose credits end at zero or below is left out by
        // ToDataString.
        bucket.credits += amount;
        bucket.ticks = mContainer.deviceManager.GetTicks();

        UpdateTotalBalance();
    }

    private void _UpdateBucket(string bucketId, long ticks, long credits)
    {
        // An unknown id gets a bucket with ticks 0, so any incoming record with ticks >= 0 fills
        // it. Ties take the incoming data. Example: local ticks 50 and credits 7 against incoming
        // ticks 40 and credits 9 keeps 7.
        Bucket bucket = CreateOrGetBucket(bucketId, 0, 0);
        if (ticks >= bucket.ticks)
        {
            bucket.ticks = ticks;
            bucket.credits = credits;
        }
    }

    public void UpdateFromDataString(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        
        string[] components = data.Split(',');
        
        if (components.Length == 0)
        {
            return;
        }
        
        // An odd count is logged, but complete pairs are still merged and the trailing element is
        // ignored.
        if (components.Length % 2 != 0)
        {
            Debug.LogError("[PlayerBalance] bucket data corrupted");
        }
        
        // The start bucket exists before merging, so an incoming record with an empty id replaces
        // the start balance rather than adding a second bucket. Example: start 100, incoming ""
        // with ticks 5 and credits 40 sets it to 40.
        if (mStartBucket == null)
        {
            mStartBucket = CreateOrGetBucket(string.Empty, 0, mStartBalance);
        }

        for (int i = 0; i + 1 < components.Length; i += 2)
        {
            try
            {
                string bucketId = components[i];
                string content = components[i + 1];
                
                // Bad Base64 throws and is logged by the catch, and the loop continues with the
                // next pair. Payloads shorter than 16 bytes and negative credits are skipped.
                byte[] buffer = Convert.FromBase64String(content);
                if (buffer.Length >= 16)
                {
                    long ticks = BitConverter.ToInt64(buffer, 0);
                    long credits = BitConverter.ToInt64(buffer, 8);

                    if (credits >= 0)
                    {
                        _UpdateBucket(bucketId, ticks, credits);
                    }
                }
            }
            catch (Exception e)
            { 
                Debug.LogException(e);    
            }
        }
        
        UpdateTotalBalance();
    }

    /// <summary>
    /// Returns null only when no bucket exists. If every bucket has credits of zero or less, it
    /// returns an empty string. The start bucket's empty id makes the output begin with a comma.
    /// </summary>
    public string ToDataString()
    {
        if (mBuckets.Count == 0)
        {
            return null;
        }

        IEnumerable<string> values = mBuckets
            .Where(bucket => bucket.credits > 0)
            .SelectMany(bucket => new string[]{ bucket.bucketId, bucket.GetDataString() });
        
        return string.Join(",", values.ToArray());
    }

    public string ToCloudString()
    {
        return null;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift unvisited entries. Every named bucket is removed
    /// and its id added to resetSet, while the empty-id start bucket stays, so the total falls back
    /// to its credits.
    /// </summary>
    public void ForceReset(HashSet<string> resetSet)
    {
        if (resetSet == null)
        {
            return;
        }
        
        bool changed = false;

        for (int i = mBuckets.Count - 1; i >= 0; --i)
        {
            Bucket bucket = mBuckets[i];

            if (string.IsNullOrEmpty(bucket.bucketId))
            {
                continue;
            }

            resetSet.Add(bucket.bucketId);
                
            changed = true;
            mBuckets.RemoveAt(i);
        }
        
        if (changed)
        {
            UpdateTotalBalance();
        }
    }

    /// <summary>
    /// Removes only named buckets whose ids appear in resetSet, such as a set filled by ForceReset
    /// on another copy. The start bucket is kept.
    /// </summary>
    public void ApplyReset(HashSet<string> resetSet)
    {
        if (resetSet == null)
        {
            return;
        }
        
        bool changed = false;

        for (int i = mBuckets.Count - 1; i >= 0; --i)
        {
            Bucket bucket = mBuckets[i];

            if (string.IsNullOrEmpty(bucket.bucketId) || !resetSet.Contains(bucket.bucketId))
            {
                continue;
            }

            changed = true;
            mBuckets.RemoveAt(i);
        }
        
        if (changed)
        {
            UpdateTotalBalance();
        }
    }

    #endregion
}
