using System;
using UnityEngine;

/// <summary>
/// A simple semi random number generator which goes through the next in a sequence each time.
/// </summary>
public class SemiRandom
{
    private int mCurrent;
    public static readonly int MaxSeed = int.MaxValue;
    public SemiRandom(){}

    public SemiRandom(int seed)
    {
        mCurrent = seed;
    }

    /// <summary>
    /// Linear congruent pseudo random
    /// </summary>
    private int GetNext()
    {
        // Multiplication wraps on overflow; masking the sign bit keeps the result in [0,
        // int.MaxValue] while mCurrent keeps the full state.
        return (mCurrent = mCurrent * 214013 + 2531011) & int.MaxValue;
    }

    /// <summary>
    /// The current seed - can be stored to generate the same sequence in the future.
    /// </summary>
    /// <value>The current seed.</value>
    public int Seed
    {
        get { return mCurrent; }
        set { mCurrent = value; }
    }

    /// <summary>
    /// The next 32-bit integer, in the range [0, <see cref="Int32.MaxValue"/>].
    /// </summary>
    public int NextInt
    {
        get { return GetNext(); }
    }

    /// <summary>
    /// The next floating point number, in the range [0.0, 1.0].
    /// </summary>
    public float NextFloat
    {
        // Dividing by int.MaxValue makes 1.0 reachable, so the range is inclusive at both ends.
        get { return GetNext() / (float)SemiRandom.MaxSeed; }
    }

    public int Range(int min, int max)
    {
        // Result is in [min, max); max equal to min divides by zero, and max below min gives a
        // negative modulus.
        return min + (GetNext() % (max - min));
    }

    public float Range(float min, float max)
    {
        return min + NextFloat * (max - min);
    }
}
