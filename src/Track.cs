using System;

/// <summary>
/// The metadata of one track, as TagParser decodes it from a DMAP response.
/// </summary>
public sealed class Track
{
    public String Artist;
    public String Album;
    public String Comment;
    public String Title;
    public String Genre;
    public String FilePath;
    public long LastModified;
    public short Rating;
    public short TrackNumber;
    public short Year;
    public short Flags;
    public byte Channels;
    public int Index;
    /// <summary>
    /// True when the response carried an asul item, which marks an internet radio stream.
    /// </summary>
    public bool IsLoaded;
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
        Comment = null;
        Title = null;
        Genre = null;
        FilePath = null;
        LastModified = 0;
        Rating = 0;
        TrackNumber = 0;
        Year = 0;
        Flags = 0;
        Channels = 0;
        Index = 0;
        IsLoaded = false;
        Cover = null;
    }
}
