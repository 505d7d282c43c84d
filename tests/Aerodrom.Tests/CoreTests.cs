/*
 * Unit tests in which each test builds its own helper object and checks what it returns against
 * fixed values, so no state carries from one test to another. They cover which fields and
 * properties MemberSerializationInfo picks, with and without a DataContract, and how it names
 * them; how KeyIndexTable overwrites and looks up keys; KeystreamCipher's in-place result and its
 * seed-length check; RecentCache's five-entry eviction and its handling of a repeated key;
 * TimestampTraceListener's line prefix; that LocalizedStrings resolves; NetworkHelper's answers
 * when given no adapter; and that an AirPlayServer can be built and stopped without an adapter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

public class MemberSerializationInfoTests
{
    /// <summary>
    /// Each member tests one case: a private marked field, a renamed field, an unmarked field, a
    /// marked constant, a member that is both marked and ignored, a settable property and a
    /// get-only property.
    /// </summary>
    [DataContract]
    private class WithContract
    {
        [DataMember]
        private int hidden = 0;
        [DataMember(Name = "renamed")]
        public string Field;
        public int NotMarked;
        [DataMember]
        public const int Constant = 1;
        [DataMember]
        [IgnoreDataMember]
        public int Ignored;
        [DataMember]
        public int Property { get; set; }
        [DataMember]
        public int GetOnly { get { return hidden; } }
    }

    private class WithoutContract
    {
        public int Field;
        public const int Constant = 1;
        [IgnoreDataMember]
        public int Ignored;
        public int Property { get; set; }
        public int GetOnly { get { return 0; } }
    }

    [Fact]
    public void WithContractOnlyDataMembersCountAndUnnamedOnesTakeTheMemberName()
    {
        MemberSerializationInfo info = new MemberSerializationInfo(typeof(WithContract));

        // hidden counts because it is marked, even though it is private. NotMarked, Constant and
        // Ignored are expected to be left out. Sorting in descending order puts hidden first,
        // since h sorts after F.
        Assert.Equal(new[] { "hidden", "Field" }, info.GetFieldInfos().Select(f => f.Name).OrderByDescending(n => n));
        // A data member takes its attribute's Name when one is given, so Field shows up as
        // renamed, while hidden, marked with no name, keeps its own name.
        Assert.Equal(new[] { "hidden", "renamed" }, info.GetFieldDataMembers().Select(m => m.Name).OrderBy(n => n));
        // GetOnly is marked but has no setter, and it is expected to be left out.
        Assert.Equal(new[] { "Property" }, info.GetPropertyInfos().Select(p => p.Name));
        Assert.Equal("Property", info.GetPropertyDataMembers().Single().Name);
    }

    [Fact]
    public void WithoutContractPublicMembersCountWithDefaultAttributes()
    {
        MemberSerializationInfo info = new MemberSerializationInfo(typeof(WithoutContract));

        // With no contract, the public Field counts, while the constant and the [IgnoreDataMember]
        // field do not.
        Assert.Equal(new[] { "Field" }, info.GetFieldInfos().Select(f => f.Name));
        DataMemberAttribute field = info.GetFieldDataMembers().Single();
        Assert.Equal("Field", field.Name);
        // The attribute built for an unmarked member carries DataMemberAttribute's own defaults:
        // EmitDefaultValue is true and IsRequired is false.
        Assert.True(field.EmitDefaultValue);
        Assert.False(field.IsRequired);
        Assert.Equal(new[] { "Property" }, info.GetPropertyInfos().Select(p => p.Name));
        Assert.Equal("Property", info.GetPropertyDataMembers().Single().Name);
    }

    [Fact]
    public void NullTypeIsRefused()
    {
        Assert.Throws<ArgumentNullException>(() => new MemberSerializationInfo(null));
    }
}

public class KeyIndexTableTests
{
    [Fact]
    public void SetOverwritesAndAnUnknownValueIsNotFound()
    {
        KeyIndexTable table = new KeyIndexTable();
        table.SetStringIndex("a", 1);
        // Setting the same string key twice keeps only the last index, 2.
        table.SetStringIndex("a", 2);
        table.SetLongIndex(7, 3);

        Assert.Equal(2, table.GetStringIndex("a"));
        Assert.Equal(3, table.GetLongIndex(7));
        Assert.False(table.ContainsLong(8));
        // Each kind of key is stored separately, so 7 stored as a long is not found as a double.
        Assert.False(table.ContainsDouble(7));
        // Reading an absent key throws instead of returning a default value.
        Assert.Throws<KeyNotFoundException>(() => table.GetLongIndex(8));
    }
}

public class KeystreamCipherTests
{
    [Fact]
    public void TheExampleOfItsCommentsEncodesInPlace()
    {
        // seed[0] 0x01, seedByte 0, seed[2] 0x02 and a 5-byte buffer: previous 23, state 697
        byte[] data = { 0x10, 0x20, 0x30, 0x40, 0x50 };

        byte[] result = KeystreamCipher.XorWithKeystream(new byte[] { 0x01, 0x00, 0x02 }, data);

        // The cipher changes the input array in place and hands back that same array, not a copy.
        Assert.Same(data, result);
        Assert.Equal(new byte[] { 0x00, 0x3A, 0x4D, 0x9D, 0xE6 }, result);
    }

    [Fact]
    public void EmptyDataComesBackAndAShortSeedIsRefused()
    {
        byte[] empty = new byte[0];
        byte[] data = { 1, 2 };

        // Empty data comes back as the very same array.
        Assert.Same(empty, KeystreamCipher.XorWithKeystream(new byte[3], empty));
        // A seed shorter than three bytes throws, and the check below shows that the data was left
        // as it was, so the seed is read before any data byte is changed.
        Assert.Throws<IndexOutOfRangeException>(() => KeystreamCipher.XorWithKeystream(new byte[2], data));
        Assert.Equal(new byte[] { 1, 2 }, data);
    }
}

public class RecentCacheTests
{
    [Fact]
    public void TheSixthKeyEvictsTheFirst()
    {
        RecentCache cache = new RecentCache();
        // Six different keys go into a cache that keeps five.
        for (int i = 1; i <= 6; i++)
            cache.Add("k" + i, new byte[] { (byte)i });

        byte[] data;
        // The oldest key, k1, has been evicted, and a miss sets data to null.
        Assert.False(cache.TryGetData("k1", out data));
        Assert.Null(data);
        Assert.True(cache.TryGetData("k6", out data));
        Assert.Equal(new byte[] { 6 }, data);
        // Enumerate lists the entries from oldest to newest.
        Assert.Equal(new[] { "k2", "k3", "k4", "k5", "k6" }, cache.Enumerate().Select(e => e.Key));
    }

    [Fact]
    public void ARepeatedKeyChangesNothing()
    {
        RecentCache cache = new RecentCache();
        cache.Add("a", new byte[] { 1 });
        cache.Add("b", new byte[] { 2 });
        // Adding a again changes nothing: its value stays 1 and its place stays oldest. After c0
        // to c2 the cache holds a, b, c0, c1 and c2, so adding d evicts a.
        cache.Add("a", new byte[] { 3 });
        for (int i = 0; i < 3; i++)
            cache.Add("c" + i, new byte[0]);

        byte[] data;
        Assert.True(cache.TryGetData("a", out data));
        Assert.Equal(new byte[] { 1 }, data);
        cache.Add("d", new byte[0]);
        Assert.False(cache.Contains("a"));
    }
}

public class TimestampTraceListenerTests
{
    [Fact]
    public void ALineStartsWithTheTime()
    {
        StringWriter log = new StringWriter();
        // The listener writes to a StringWriter so the output can be read back.
        TimestampTraceListener listener = new TimestampTraceListener { Writer = log };
        // A second of slack lets the check pass even if the written time drops fractions of a
        // second.
        DateTime before = DateTime.Now.AddSeconds(-1);

        listener.WriteLine("GET /server-info HTTP/1.1");

        string line = log.ToString();
        // Splitting on " GET " leaves the timestamp alone in parts[0], and that text must parse as
        // a date.
        string[] parts = line.Split(new[] { " GET " }, StringSplitOptions.None);
        Assert.Equal(2, parts.Length);
        Assert.InRange(DateTime.Parse(parts[0]), before, DateTime.Now);
        Assert.EndsWith(" GET /server-info HTTP/1.1" + Environment.NewLine, line);
    }
}

public class ResourceTests
{
    [Fact]
    public void EveryLocalizedStringResolves()
    {
        // The public, static, parameterless methods that return a string are the localized texts.
        MethodInfo[] texts = typeof(LocalizedStrings).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.ReturnType == typeof(string) && m.GetParameters().Length == 0).ToArray();

        // The count is fixed at 53, so adding or removing a text makes this test fail.
        Assert.Equal(53, texts.Length);
        foreach (MethodInfo text in texts)
            Assert.False(string.IsNullOrEmpty((string)text.Invoke(null, null)), text.Name);
        // These four texts are format strings, and formatting each with "detail" must show that
        // word, so each one has to use its {0} placeholder.
        foreach (string format in new[] { LocalizedStrings.ErrorStartServer(), LocalizedStrings.StartError(), LocalizedStrings.DnsServiceException(), LocalizedStrings.VideoError() })
            Assert.Contains("detail", string.Format(format, "detail"));
    }
}

public class NetworkHelperTests
{
    [Fact]
    public void WithoutAnAdapterThereIsNoAddressAndTheAnswersAreRtsp()
    {
        MemoryStream ok = new MemoryStream();
        MemoryStream refused = new MemoryStream();

        NetworkHelper.SendOkResponse(ok);
        NetworkHelper.SendServiceUnavailable(refused);

        // With a null adapter there are no addresses, no IPv6 and an empty MAC string.
        Assert.Empty(NetworkHelper.GetIpAddressesByIndex(null));
        Assert.False(NetworkHelper.HasIpv6ByIndex(null));
        Assert.Equal("", NetworkHelper.GetMacByIndex(null));
        // Both answers are RTSP status lines, written to whatever stream is passed in.
        Assert.StartsWith("RTSP/1.0 200 OK\r\n", System.Text.Encoding.ASCII.GetString(ok.ToArray()));
        Assert.StartsWith("RTSP/1.0 503 Service Unavailable\r\n", System.Text.Encoding.ASCII.GetString(refused.ToArray()));
    }
}

public class AirPlayServerTests
{
    [Fact]
    public void WithoutAnAdapterTheServerIsStillMade()
    {
        // App hands no adapter when none was connected at start, and StopListeners then ends it.
        AirPlayServer server = new AirPlayServer(7000 - 83, null, null, null, null);

        // The test has no assertion: it passes if neither the constructor nor StopListeners
        // throws.
        server.StopListeners();
    }
}
