/*
 * Defines two command payloads for a camera and two helpers that deliver data to it.
 * SendTcpMessage opens a TCP connection, writes a UTF-8 message if one is given, and closes the
 * connection. SendWebRequest posts UTF-8 parameters with credentials and returns the whole
 * response body as text.
 */
using IXLAVO.Integration.Util;
using IXLAVO.Integriti.Integration.Interface;
using System.ComponentModel;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Linq; using static MobotixPlugin.PluginDescription.MobotixPersistedConnection;
namespace MobotixPlugin { public class MobotixEventCommand : BaseCommand
    { public MobotixEventCommand() : base() { }
        [Name("Message")]
        [Description("Enter the message to send with the event to Mobotix.")]
        [Integriti("Command Details")] public string Message { get; set; } }

    public class MobotixSetOutputCommand : BaseCommand
    { public MobotixSetOutputCommand() : base() { }
        [Name("State")]
        [Description("Set as true to set the selected outputs to High, and false to set the selected outputs to Low")]
        [Integriti("Command Details")] public bool State { get; set; }

        [Name("Change Time (Seconds)")]
        [Description("Optionally select the number of seconds to change the output state for before it changes back")]
        [Integriti("Command Details")] public int Time { get; set; }

        [Name("Output Mask")]
        [Description("Use the Output Mask to select which outputs should be set to the selected state (0x1 is output 1, 0x2 is output 2, 0x3 is output 1 and output 2)")]
        [Integriti("Command Details")] public string OutMask { get; set; }

    }

    /// <summary>
    /// The TcpClient constructor connects at once, so an unreachable address throws before any
    /// debug line is logged.
    /// </summary>
    public static class MobotixHelpers
    { public static void SendTcpMessage(string address, int port, string message, LoggingOracle loggingOracle)
        { using (var client = new System.Net.Sockets.TcpClient(address, port)) { loggingOracle.Log(LogLevel.Debug, DataCodec.StringTable.ReadString(291));
                // With a null message the helper still connects and closes, sending no data. An
                // empty string writes zero bytes.
                if (message != null)
                { loggingOracle.Log(LogLevel.Debug, DataCodec.StringTable.ReadString(358));
                    var data = Encoding.UTF8.GetBytes(message);
                    client.GetStream().Write(data, 0, data.Length); }

                loggingOracle.Log(LogLevel.Debug, DataCodec.StringTable.ReadString(425));
                // Closes the stream and then the client explicitly. The using block disposes the
                // client again when it exits.
                client.GetStream().Close();
                client.Close(); } }

        /// <summary>
        /// Unlike the listener's Start, this sets no timeouts, so the library defaults apply.
        /// Connection and authentication failures, and HTTP error statuses, surface as exceptions
        /// from GetRequestStream or GetResponse. The whole body is read before the reader, stream
        /// and response are disposed in reverse order.
        /// </summary>
        public static String SendWebRequest(string address, string parameters, string username, string password)
        { WebRequest request = WebRequest.Create(address); var bodyBytes = Encoding.UTF8.GetBytes(parameters); request.Method = DataCodec.StringTable.ReadString(90); request.ContentType = DataCodec.StringTable.ReadString(99); request.ContentLength = bodyBytes.Length; CredentialCache credentials = new CredentialCache(); credentials.Add(new Uri(address), DataCodec.StringTable.ReadString(166), new NetworkCredential(username, password)); request.Credentials = credentials; using (var requestStream = request.GetRequestStream()) { requestStream.Write(bodyBytes, 0, bodyBytes.Length); } using (WebResponse response = request.GetResponse()) using (Stream responseStream = response.GetResponseStream()) using (StreamReader reader = new StreamReader(responseStream)) { return reader.ReadToEnd(); } }
    }
}
