using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the five most recently added entries, looked up by key.
/// </summary>
sealed class RecentCache
{
    

    /// <summary>
    /// Queue keeps entries in insertion order, so Dequeue always drops the oldest one.
    /// </summary>
    private Queue<CacheEntry> cache = new Queue<CacheEntry>();

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    public RecentCache()
    {

    }

    /// <summary>
    /// Clears the cache.
    /// </summary>
    public void Clear()
    {
        cache.Clear();
    }

    /// <summary>
    /// Adds the specified item to the cache.
    /// </summary>
    /// <param name="key">The key of the item.</param>
    /// <param name="data">The data of the item.</param>
    public void Add(String key, byte[] data)
    {
        CacheEntry item = new CacheEntry(key, data);
        #region Add item to cache
        // A duplicate key is ignored. The old data stays and its place in the queue does not
        // change, so adding it again does not make it more recent.
        if (!Contains(key))
        {
            cache.Enqueue(item);
            // This allows at most five entries. Adding a sixth distinct key evicts the first one
            // added.
            if (cache.Count > 5)
                cache.Dequeue();
        }
        #endregion
    }

    /// <summary>
    /// Determines whether the specified item is in cache.
    /// </summary>
    /// <param name="key">The item to check.</param>
    /// <returns>Indicates whether the item is in cache.</returns>
    public bool Contains(String key)
    {
        // A linear scan is enough for five entries. String.Equals is ordinal and case-sensitive.
        foreach (CacheEntry entry in cache)
            if (entry.Key.Equals(key))
                return true;
        return false;
    }

    /// <summary>
    /// Attempts to retrieve the item in the cache.
    /// </summary>
    /// <param name="key">The item to retrieve.</param>
    /// <param name="data">The cached data.</param>
    /// <returns>Indicates whether the specified entry was retrieved.</returns>
    public bool TryGetData(String key, out byte[] data)
    {

        #region Check cache first
        foreach (CacheEntry entry in cache)
        {
            if (entry.Key.Equals(key))
            {
                // Returns the stored array itself, the same one passed to Add, so changes by the
                // caller also change the cached data.
                data = entry.Data;
                return true;
            }
        }
        data = null;
        return false;
        #endregion
    }

    /// <summary>
    /// The entries, oldest first.
    /// </summary>
    public IEnumerable<CacheEntry> Enumerate()
    {
        foreach (CacheEntry entry in cache)
        {
            yield return entry;
        }
    }

} 	// End of RecentCache Class

/// <summary>
/// An item from the RecentCache.
/// </summary>
sealed class CacheEntry
{
    public String Key;
    public byte[] Data;

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="key">The key of this entry.</param>
    /// <param name="data">The data of this entry.</param>
    public CacheEntry(String key, byte[] data)
    {
        this.Key = key;
        this.Data = data;
    }
} 	// End of CacheEntry Class
