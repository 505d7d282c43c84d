/*
 * Maps values of six key types to int indexes, keeping one dictionary per type behind matching
 * Contains, Get and Set methods. Set adds or overwrites an entry, while Get throws
 * KeyNotFoundException for a value never set, so a lookup of an uncertain value goes through
 * Contains first.
 */
using System;
using System.Collections.Generic;

internal sealed class KeyIndexTable
{
    /// <summary>
    /// Holds at most two entries, one for true and one for false.
    /// </summary>
    private Dictionary<bool, int> boolIndexes = new Dictionary<bool, int>();
    private Dictionary<long, int> longIndexes = new Dictionary<long, int>();
    private Dictionary<float, int> floatIndexes = new Dictionary<float, int>();
    /// <summary>
    /// NaN equals itself under Double.Equals, so NaN can be stored and found as a key.
    /// </summary>
    private Dictionary<double, int> doubleIndexes = new Dictionary<double, int>();
    /// <summary>
    /// DateTime equality compares ticks only, so a UTC and a local time with the same ticks share
    /// one entry.
    /// </summary>
    private Dictionary<DateTime, int> dateTimeIndexes = new Dictionary<DateTime, int>();
    /// <summary>
    /// Keys compare ordinally and case-sensitively; a null string throws ArgumentNullException in
    /// Contains, Get and Set.
    /// </summary>
    private Dictionary<string, int> stringIndexes = new Dictionary<string, int>();

    public bool ContainsBool(bool value)
    {
        return this.boolIndexes.ContainsKey(value);
    }

    public bool ContainsLong(long value)
    {
        return this.longIndexes.ContainsKey(value);
    }

    public bool ContainsFloat(float value)
    {
        return this.floatIndexes.ContainsKey(value);
    }

    public bool ContainsDouble(double value)
    {
        return this.doubleIndexes.ContainsKey(value);
    }

    public bool ContainsDateTime(DateTime value)
    {
        return this.dateTimeIndexes.ContainsKey(value);
    }

    public bool ContainsString(string value)
    {
        return this.stringIndexes.ContainsKey(value);
    }

    public int GetBoolIndex(bool value)
    {
        return this.boolIndexes[value];
    }

    public int GetLongIndex(long value)
    {
        return this.longIndexes[value];
    }

    public int GetFloatIndex(float value)
    {
        return this.floatIndexes[value];
    }

    public int GetDoubleIndex(double value)
    {
        return this.doubleIndexes[value];
    }

    public int GetDateTimeIndex(DateTime value)
    {
        return this.dateTimeIndexes[value];
    }

    public int GetStringIndex(string value)
    {
        return this.stringIndexes[value];
    }

    /// <summary>
    /// Setting the same value again replaces its index; the table never removes entries.
    /// </summary>
    public void SetBoolIndex(bool value, int index)
    {
        this.boolIndexes[value] = index;
    }

    public void SetLongIndex(long value, int index)
    {
        this.longIndexes[value] = index;
    }

    public void SetFloatIndex(float value, int index)
    {
        this.floatIndexes[value] = index;
    }

    public void SetDoubleIndex(double value, int index)
    {
        this.doubleIndexes[value] = index;
    }

    public void SetStringIndex(string value, int index)
    {
        this.stringIndexes[value] = index;
    }

    public void SetDateTimeIndex(DateTime value, int index)
    {
        this.dateTimeIndexes[value] = index;
    }
}
