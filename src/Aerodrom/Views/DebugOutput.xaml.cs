using System;
using System.IO;

namespace Aerodrom.Views
{
    /// <summary>
    /// Shows the trace log as it stands when the window opens.
    /// </summary>
    public partial class DebugOutput
    {
        public DebugOutput()
        {
            InitializeComponent();
            Title = LocalizedStrings.DebugOutput();
            // The log stays open for writing, so it is read with sharing allowed.
            using (StreamReader reader = new StreamReader(new FileStream(App.TraceLogPath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                TraceLogTextBox.Text = reader.ReadToEnd();
            }
            TraceLogTextBox.ScrollToEnd();
        }
    }
}
