using System;

/// <summary>
/// The metadata of one track, as TagParser decodes it from a DMAP response.
/// </summary>
public sealed class Track
{
    public String Artist;
    public String Album;
    public String Genre;
    public String Title;
    public String Composer;
    public String Description;
    public long PersistentId;
    public short TrackNumber;
    public short TrackCount;
    public short DiscNumber;
    public short DiscCount;
    public byte DataKind;
    /// <summary>
    /// The track's length in milliseconds.
    /// </summary>
    public int Duration;
    /// <summary>
    /// True when the response carried an asul item, which marks an internet radio stream.
    /// </summary>
    public bool IsInternetRadio;
    /// <summary>
    /// The cover picture's bytes, or null when the track has none.
    /// </summary>
    public byte[] Cover;

    /// <summary>
    /// Clears every field, so a new parse keeps nothing from the one before.
    /// </summary>
    public void Reset()
    {
        Artist = null;
        Album = null;
        Genre = null;
        Title = null;
        Composer = null;
        Description = null;
        PersistentId = 0;
        TrackNumber = 0;
        TrackCount = 0;
        DiscNumber = 0;
        DiscCount = 0;
        DataKind = 0;
        Duration = 0;
        IsInternetRadio = false;
        Cover = null;
    }
}
