using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;

/// <summary>
/// Looks up the network adapter that App picked by its WMI Win32_NetworkAdapterConfiguration
/// Index, and writes the plain RTSP answers of the servers.
/// </summary>
internal sealed class NetworkHelper
{
    /// <summary>
    /// The adapter's IPv4 and IPv6 addresses, in WMI's order. A null index (no adapter) has none.
    /// </summary>
    public static string[] GetIpAddressesByIndex(string index)
    {
        return (string[])GetAdapterProperty(index, "IPAddress") ?? new string[0];
    }

    public static bool HasIpv6ByIndex(string index)
    {
        return GetIpAddressesByIndex(index).Any(address => address.Contains(':'));
    }

    /// <summary>
    /// The adapter's MAC address as "AA:BB:CC:DD:EE:FF", or an empty string when there is none.
    /// </summary>
    public static string GetMacByIndex(string index)
    {
        return (string)GetAdapterProperty(index, "MACAddress") ?? "";
    }

    public static void SendOkResponse(Stream stream)
    {
        SendResponse(stream, "200 OK");
    }

    public static void SendServiceUnavailable(Stream stream)
    {
        SendResponse(stream, "503 Service Unavailable");
    }

    private static void SendResponse(Stream stream, string status)
    {
        byte[] response = Encoding.ASCII.GetBytes("RTSP/1.0 " + status + "\r\nContent-Length: 0\r\n\r\n");
        stream.Write(response, 0, response.Length);
        stream.Flush();
    }

    private static object GetAdapterProperty(string index, string property)
    {
        // WMI is not asked without an index, so a machine without an adapter (or without WMI)
        // simply has no addresses.
        if (index == null)
            return null;
        using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
        {
            foreach (ManagementBaseObject mo in mc.GetInstances())
            {
                if (index.Equals(Convert.ToString(mo["Index"])))
                    return mo[property];
            }
        }
        return null;
    }
}
