// Stand-in for the log levels and the label attribute of the integration server's utility
// library, which the plug-in's files name in namespace DataCodec.
using System;

namespace DataCodec
{
    public enum LogLevel { Debug, Internal, Info, ConnectionOpenResult, Warning, Error }

    /// <summary>
    /// The text shown for an enum value or a setting.
    /// </summary>
    public class LabelAttribute : Attribute
    {
        public LabelAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
