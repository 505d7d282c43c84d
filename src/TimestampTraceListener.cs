/*
 * Prefixes each WriteLine with the local time from DateTime.Now and a space; Write calls pass
 * through without a timestamp.
 */
using System;
using System.Diagnostics;

public sealed class TimestampTraceListener : TextWriterTraceListener
{
    public override void WriteLine(string message)
    {
        DateTime now = DateTime.Now;
        base.Write(now.ToString());
        base.Write(" ");
        base.WriteLine(message);
    }
}
