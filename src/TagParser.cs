using System;
using System.Text;
using System.Windows;

/// <summary>
/// Parser for DAAP's DMAP format, used to decode metadata responses.
/// </summary>
sealed class TagParser
{

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    public TagParser()
    {

    }

    /// <summary>
    /// Transforms the specified DMAP to the specified track.
    /// </summary>
    /// <param name="data">The raw DMAP data.</param>
    /// <param name="aMetadata">The resulting transformation result.</param>
    public void Parse(byte[] data, Track aMetadata)
    {
        ASCIIEncoding encoding;
        try
        {
            // Reset runs first so fields missing from this response do not keep values from an
            // earlier parse.
            aMetadata.Reset();
            encoding = new ASCIIEncoding();
            String Hello = encoding.GetString(data, 0, 4);
            // Short or malformed input throws inside this block. The error is shown in a message
            // box and not rethrown, so aMetadata may be only partly filled.
            DecodeMLIT(data, aMetadata);
        }
        catch (Exception exc)
        {
            MessageBox.Show(exc.Message, "Parse Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // This check runs after the catch. Any response with an asul item, even a partial one, has
        // its Artist replaced here.
        if (aMetadata.IsInternetRadio)
        {
            aMetadata.Artist = "Internetradio";
        }
    }
    /// <summary>
    /// Decodes an MLIT response.
    /// </summary>
    /// <param name="data">The DMAP data.</param>
    /// <param name="aMetadata">The resulting transformation result.</param>
    private void DecodeMLIT(byte[] data, Track aMetadata)
    {
        string buffer;
        ASCIIEncoding encoding = new ASCIIEncoding();
        // Layout: the container length is big-endian at bytes 4–7 and items start at byte 8. pos
        // is relative to byte 8. Example: the first item has its tag at 8–11, length at 12–15 and
        // value from 16. With len 5 the next tag is at 21.
        int mlitLen = GetInt32(data, 4);
        int len;
        for (int pos = 0; pos < mlitLen; pos += 4 + len)
        {
            buffer = encoding.GetString(data, pos + 8, 4);
            pos += 4;
            len = GetInt32(data, pos + 8);
            // pos + 12 is where the value starts. A negative length or one that runs past the
            // buffer is rejected before any value is read.
            if (len < 0 || len > data.Length - (pos + 12))
                throw new System.IO.InvalidDataException("Malformed DMAP item length.");

            switch (buffer)
            {
                case "caps":
                    // continue still runs the loop increment, so this item is skipped by its
                    // length like any unknown tag.
                    continue;
                case "mper":
                    // Fixed-width reads take 8, 2, 4 or 1 bytes no matter what the declared length
                    // says.
                    aMetadata.PersistentId = GetInt64(data, pos + 12);
                    break;
                case "asal":
                    aMetadata.Album = GetString(data, pos + 12, len);
                    break;
                case "asar":
                    aMetadata.Artist = GetString(data, pos + 12, len);
                    break;
                case "asgn":
                    aMetadata.Genre = GetString(data, pos + 12, len);
                    break;
                case "minm":
                    aMetadata.Title = GetString(data, pos + 12, len);
                    break;
                case "ascp":
                    aMetadata.Composer = GetString(data, pos + 12, len);
                    break;
                case "ascm":
                    GetString(data, pos + 12, len);
                    break;
                case "mikd":
                    GetByte(data, pos + 12);
                    break;
                case "asco":
                    GetByte(data, pos + 12);
                    break;
                case "asbr":
                    GetInt16(data, pos + 12);
                    break;
                case "astn":
                    aMetadata.TrackNumber = GetInt16(data, pos + 12);
                    break;
                case "asdt":
                    aMetadata.Description = GetString(data, pos + 12, len);
                    break;
                case "asul":
                    aMetadata.IsInternetRadio = true;
                    this.GetString(data, pos + 12, len);
                    break;
                case "astc":
                    aMetadata.TrackCount = GetInt16(data, pos + 12);
                    break;
                case "asdn":
                    aMetadata.DiscNumber = GetInt16(data, pos + 12);
                    break;
                case "asdc":
                    aMetadata.DiscCount = GetInt16(data, pos + 12);
                    break;
                case "asdk":
                    aMetadata.DataKind = GetByte(data, pos + 12);
                    break;
                case "astm":
                    aMetadata.Duration = GetInt32(data, pos + 12);
                    break;
            }
        }
    }
    /// <summary>
    /// Retrieves a short from the data stream at the specified position.
    /// </summary>
    /// <param name="data">The buffer to transform from.</param>
    /// <param name="pos">The position of the type inside the buffer.</param>
    /// <returns>The transformed type.</returns>
    private short GetInt16(byte[] data, int pos)
    {
        byte[] int16 = new byte[2];
        // Values are big-endian. Reversing assumes a little-endian host for BitConverter. Example:
        // 00 0C gives 12.
        Buffer.BlockCopy(data, pos, int16, 0, 2);
        Array.Reverse(int16);
        return BitConverter.ToInt16(int16, 0);
    }
    /// <summary>
    /// Retrieves an integer from the data stream at the specified position.
    /// </summary>
    /// <param name="data">The buffer to transform from.</param>
    /// <param name="pos">The position of the type inside the buffer.</param>
    /// <returns>The transformed type.</returns>
    private int GetInt32(byte[] data, int pos)
    {
        byte[] int32 = new byte[4];
        Buffer.BlockCopy(data, pos, int32, 0, 4);
        // Example: 00 00 01 00 gives 256.
        Array.Reverse(int32);
        return BitConverter.ToInt32(int32, 0);
    }
    private long GetInt64(byte[] data, int pos)
    {
        byte[] int64 = new byte[8];
        Buffer.BlockCopy(data, pos, int64, 0, 8);
        Array.Reverse(int64);
        return BitConverter.ToInt64(int64, 0);
    }
    private byte GetByte(byte[] data, int pos)
    {
        return data[pos];
    }
    private string GetIP(byte[] data, int pos)
    {
        return String.Format("{0}.{1}.{2}.{3}", data[pos], data[pos + 1], data[pos + 2], data[pos + 3]);
    }

    private string GetString(byte[] data, int pos, int len)
    {
        // A zero length returns an empty string even if pos is past the end.
        if (len == 0)
        {
            return "";
        }
        // Written as pos > Length − len so pos + len cannot overflow. Example: Length 10, pos 8,
        // len 3 gives 8 > 7, which is rejected.
        if (len < 0 || pos < 0 || pos > data.Length - len)
        {
            throw new ArgumentOutOfRangeException("len");
        }
        byte[] tempVal = new byte[len];
        Buffer.BlockCopy(data, pos, tempVal, 0, len);
        UTF8Encoding encoding = new UTF8Encoding();
        // Values are UTF-8, unlike the ASCII tags. Invalid bytes become U+FFFD instead of
        // throwing.
        return encoding.GetString(tempVal);
    }

    /// <summary>
    /// Transforms the compressed GZIP stream into an uncompressed byte buffer.
    /// </summary>
    /// <param name="data">The raw GZIP stream.</param>
    /// <returns>The uncompressed data stream.</returns>
    private static byte[] GetDMAPFromGZIP(System.IO.Stream data)
    {
        System.IO.Stream outputStream = new System.IO.MemoryStream();
        int totalcount = 0;
        try
        {
            byte[] tempBuffer = new byte[4096];
            // Disposing the GZipStream also closes the input stream.
            using (System.IO.Compression.GZipStream decompressionStream = new System.IO.Compression.GZipStream(data, System.IO.Compression.CompressionMode.Decompress))
            {
                int i;
                while ((i = decompressionStream.Read(tempBuffer, 0, tempBuffer.Length)) != 0)
                {
                    outputStream.Write(tempBuffer, 0, i);
                    totalcount += i;
                }
            }
        }
        catch (Exception exception)
        {
            // On a decompression error, the bytes read so far are still returned. totalcount
            // counts only bytes already written.
            MessageBox.Show(exception.Message, "GZIP Parse Error", MessageBoxButton.OK, MessageBoxImage.Error);

        }
        byte[] DMAP = new byte[totalcount];
        // Rewind before reading back. A single Read from a MemoryStream returns all requested
        // bytes.
        outputStream.Position = 0;
        outputStream.Read(DMAP, 0, DMAP.Length);
        return DMAP;
    }
} 	// End of TagParser Class
