// Stand-in for ZeroconfService, the Bonjour wrapper that App announces its services with. The
// Bonjour service can't be had here and no served package does mDNS on net48, so this is a plain
// stand-in: Publish reports success without sending anything on the network, and the TXT record
// is built as DNS lays it out.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace ZeroconfService
{
    public delegate void NetServiceEventHandler(NetService service);

    public delegate void NetServiceErrorEventHandler(NetService service, DNSServiceException exception);

    public sealed class NetService
    {
        public NetService(string domain, string type, string name, int port)
        {
        }

        public bool AllowMultithreadedCallbacks { get; set; }

        public byte[] TXTRecordData { get; set; }

        public event NetServiceEventHandler DidPublishService;

        public event NetServiceErrorEventHandler DidNotPublishService;

        /// <summary>
        /// The DNS TXT record: each entry as "key=value", led by its length in one byte.
        /// </summary>
        public static byte[] DataFromTXTRecordDictionary(Hashtable dictionary)
        {
            MemoryStream record = new MemoryStream();
            foreach (DictionaryEntry entry in dictionary)
            {
                byte[] text = Encoding.UTF8.GetBytes(entry.Key + "=" + entry.Value);
                if (text.Length > 255)
                    throw new ArgumentException("A TXT record entry holds at most 255 bytes.", "dictionary");
                record.WriteByte((byte)text.Length);
                record.Write(text, 0, text.Length);
            }
            return record.ToArray();
        }

        public void Publish()
        {
            if (DidPublishService != null)
                DidPublishService(this);
        }

        public void Stop()
        {
        }
    }

    public static class DNSService
    {
        /// <summary>
        /// The stand-in's own version. Its revision's upper 16 bits (MajorRevision) are not 0, as
        /// for an installed daemon.
        /// </summary>
        public static Version DaemonVersion
        {
            get { return new Version(1, 0, 0, 0x10000); }
        }
    }

    public sealed class DNSServiceException : Exception
    {
        public DNSServiceException(string message) : base(message)
        {
        }
    }
}
