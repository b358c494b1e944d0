using System;

/// <summary>
/// A long counter (coins, crash counts, rewards) as a value type. Built implicitly from int and
/// long; reading it back as a number takes an explicit cast.
/// </summary>
[Serializable]
public struct ELong : IEquatable<ELong>
{
    private long mValue;

    private ELong(long value)
    {
        mValue = value;
    }

    public static implicit operator ELong(long value)
    {
        return new ELong(value);
    }

    public static explicit operator long(ELong value)
    {
        return value.mValue;
    }

    public static explicit operator int(ELong value)
    {
        return (int)value.mValue;
    }

    public static ELong operator +(ELong a, ELong b)
    {
        return new ELong(a.mValue + b.mValue);
    }

    public static bool operator <(ELong a, ELong b)
    {
        return a.mValue < b.mValue;
    }

    public static bool operator >(ELong a, ELong b)
    {
        return a.mValue > b.mValue;
    }

    public static bool operator ==(ELong a, ELong b)
    {
        return a.mValue == b.mValue;
    }

    public static bool operator !=(ELong a, ELong b)
    {
        return a.mValue != b.mValue;
    }

    public bool Equals(ELong other)
    {
        return mValue == other.mValue;
    }

    public override bool Equals(object obj)
    {
        return obj is ELong && Equals((ELong)obj);
    }

    public override int GetHashCode()
    {
        return mValue.GetHashCode();
    }

    public override string ToString()
    {
        return mValue.ToString();
    }
}
