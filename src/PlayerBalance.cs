using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UniRx;

/// <summary>
/// A spendable balance (coins, dynamite). Each device keeps its own bucket of credits and debits,
/// and the total is the start balance plus all credits minus all debits, so each device writes
/// only its own bucket and merging copies never counts a credit or a debit twice.
/// </summary>
public class PlayerBalance : IPlayerDataEntry
{
    public class Bucket
    {
        public string bucketId;
        public long ticks;
        public long credits;
        public long debits;

        public Bucket(string bucketId, long ticks, long credits, long debits)
        {
            this.bucketId = bucketId;
            this.ticks = ticks;
            this.credits = credits;
            this.debits = debits;
        }

        public string GetDataString()
        {
            // 8 bytes of ticks, 8 of credits, 8 of debits, read back by UpdateFromDataString.
            byte[] bytes = new byte[24];
            Buffer.BlockCopy(BitConverter.GetBytes(ticks), 0, bytes, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(credits), 0, bytes, 8, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(debits), 0, bytes, 16, 8);
            return Convert.ToBase64String(bytes);
        }
    }

    private PlayerDataContainer mContainer;

    private string mKey;
    private string mKeyName;

    private long mStartBalance;

    private List<Bucket> mBuckets = new List<Bucket>();

    private BehaviorSubject<long> mTotal;

    public PlayerBalance(PlayerDataContainer container, string key, long startBalance)
    {
        mContainer = container;
        // Lower-cased like the other entries; the "b_" prefix keeps balance keys apart from
        // statistic ("s_") and value ("v_") keys. Transactions refer to the balance by keyName.
        key = key.ToLower();
        mKeyName = key;
        mKey = "b_" + key;
        mStartBalance = startBalance;
        container.AddBalance(this);
    }

    public string key { get { return mKey; } }

    public string keyName { get { return mKeyName; } }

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

    private Bucket CreateOrGetBucket(string bucketId)
    {
        Bucket bucket = GetBucket(bucketId);
        if (bucket == null)
        {
            bucket = new Bucket(bucketId, 0, 0, 0);
            mBuckets.Add(bucket);
        }

        return bucket;
    }

    private void EnsureStartBucket()
    {
        // The empty-id bucket carries the start balance as its credits; it is never reset.
        if (GetBucket(string.Empty) == null)
        {
            mBuckets.Add(new Bucket(string.Empty, 0, mStartBalance, 0));
        }
    }

    private void UpdateTotalBalance()
    {
        EnsureStartBucket();

        long total = 0;
        for (int i = 0, c = mBuckets.Count; i < c; ++i)
        {
            total += mBuckets[i].credits - mBuckets[i].debits;
        }

        if (mTotal == null)
        {
            mTotal = new BehaviorSubject<long>(total);
        }
        else if (mTotal.Value != total)
        {
            mTotal.OnNext(total);
        }
    }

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
        get { return Total.Value; }
    }

    private void Book(long credit, long debit)
    {
        // Only this device's bucket is written, stamped with the current ticks so it wins the
        // merge against older copies of itself.
        Bucket bucket = CreateOrGetBucket(mContainer.deviceId);
        bucket.credits += credit;
        bucket.debits += debit;
        bucket.ticks = mContainer.deviceManager.GetTicks();

        UpdateTotalBalance();
    }

    public void CreditAmount(long amount)
    {
        if (amount > 0)
        {
            Book(amount, 0);
        }
        else if (amount < 0)
        {
            Book(0, -amount);
        }
    }

    /// <summary>
    /// A negative amount credits the balance (refunds and currency bought in the store).
    /// </summary>
    public void DebitAmount(long amount)
    {
        if (amount > 0)
        {
            Book(0, amount);
        }
        else if (amount < 0)
        {
            Book(-amount, 0);
        }
    }

    public void UpdateFromDataString(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }

        string[] components = data.Split(',');

        if (components.Length % 2 != 0)
        {
            Debug.LogError("[PlayerBalance] bucket data corrupted");
        }

        for (int i = 0; i + 1 < components.Length; i += 2)
        {
            try
            {
                string bucketId = components[i];
                byte[] buffer = Convert.FromBase64String(components[i + 1]);
                if (buffer.Length >= 24)
                {
                    long ticks = BitConverter.ToInt64(buffer, 0);
                    long credits = BitConverter.ToInt64(buffer, 8);
                    long debits = BitConverter.ToInt64(buffer, 16);

                    // Negative counters cannot be written by this class, so such a bucket is
                    // corrupt and left as it was.
                    if (credits >= 0 && debits >= 0)
                    {
                        // A device's bucket only grows, so the copy with the newest ticks holds
                        // everything; equal ticks overwrite, so reading the same data is harmless.
                        Bucket bucket = CreateOrGetBucket(bucketId);
                        if (ticks >= bucket.ticks)
                        {
                            bucket.ticks = ticks;
                            bucket.credits = credits;
                            bucket.debits = debits;
                        }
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

    public string ToDataString()
    {
        EnsureStartBucket();

        IEnumerable<string> values = mBuckets
            .Where(bucket => bucket.credits != 0 || bucket.debits != 0)
            .SelectMany(bucket => new string[] { bucket.bucketId, bucket.GetDataString() });

        return string.Join(",", values.ToArray());
    }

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

            // The start bucket stays, so a reset balance is back at its start value.
            if (string.IsNullOrEmpty(bucket.bucketId))
            {
                continue;
            }

            // Recorded so other copies drop this device's bucket in ApplyReset.
            resetSet.Add(bucket.bucketId);

            changed = true;
            mBuckets.RemoveAt(i);
        }

        if (changed)
        {
            UpdateTotalBalance();
        }
    }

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
}
