/*
 * Receives IP Notify messages over TCP on the configured receive port, handling one connection at
 * a time. A background thread starts an asynchronous accept and then blocks on a reset event until
 * the accept callback is done with that client. The callback reads the message as ASCII until the
 * sender closes the connection. It logs the message as a device warning and can also set the
 * device state to Met. Stop clears the running flag and releases the event so the loop ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataCodec;
using IXLAVO.Integriti.Integration.Interface;
using static MobotixPlugin.PluginDescription.MobotixPersistedConnection;

namespace MobotixPlugin
{
    public class MobotixIPNotifyListener
    {
        private MobotixConnectionDetails _communicationDetails;

        private TcpListener _tcpListener;

        private ManualResetEvent _doneEvent;

        private Thread _listenThread;

        /// <summary>
        /// Volatile because Start and Stop write it on the caller's thread, while the listen thread
        /// and accept callbacks read it.
        /// </summary>
        private volatile bool _isRunning;

        public MobotixIPNotifyListener(MobotixConnectionDetails details)
        {
            _communicationDetails = details;
            // Binds to every local interface, but the socket opens only when Start is called.
            _tcpListener = new TcpListener(IPAddress.Any, _communicationDetails.LoginDetails.ReceivePort);
            _doneEvent = new ManualResetEvent(initialState: false);
        }

        public void Start()
        {
            _tcpListener.Start();
            _isRunning = true;
            _listenThread = new Thread(ListenForClients);
            // A background thread does not keep the process alive after the foreground threads
            // end.
            _listenThread.IsBackground = true;
            _listenThread.Start();
        }

        private void ListenForClients()
        {
            while (_isRunning)
            {
                // Reset before each accept so that WaitOne blocks until that accept's callback, or
                // Stop, sets the event.
                _doneEvent.Reset();
                _tcpListener.BeginAcceptTcpClient(OnAcceptCallback, _tcpListener);
                _doneEvent.WaitOne();
            }
        }

        private void OnAcceptCallback(IAsyncResult ar)
        {
            if (ar.AsyncState is TcpListener tcpListener)
            {
                // Once Stop closes the listener, the pending accept completes, and this check then
                // skips EndAcceptTcpClient.
                if (_isRunning && tcpListener.Server.IsBound)
                {
                    TcpClient tcpClient = null;
                    try
                    {
                        tcpClient = tcpListener.EndAcceptTcpClient(ar);
                        byte[] bytes = new byte[256];
                        string text = null;
                        NetworkStream networkStream = tcpClient.GetStream();
                        // A client that stays silent is dropped, so the next one can be accepted.
                        networkStream.ReadTimeout = 10000;
                        int count;
                        // Read returns 0 only when the client closes its side. A timeout throws
                        // instead, so the text read so far is not logged.
                        while ((count = networkStream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            text += Encoding.ASCII.GetString(bytes, 0, count);
                        }
                        _communicationDetails.Logging.HostInterface.LogEvent(LogLevel.Warning, string.Format(StringTable.ReadString(492), _communicationDetails.DeviceInfo.Name, text), _communicationDetails.DeviceInfo, null, Transitions.DeviceStateChanged, Levels.Warning, DateTimeOffset.Now);
                        if (_communicationDetails.LoginDetails.SetStatusOnIPNotify)
                        {
                            // When SetStatusOnIPNotify is on, the received text is also passed
                            // along when the device state is set to Met.
                            _communicationDetails.Logging.HostInterface.SetDeviceState(_communicationDetails.DeviceInfo.Id, InterfaceTypes.DeviceState.Met, text);
                        }
                    }
                    catch (Exception ex)
                    {
                        _communicationDetails.Logging.LogError(_communicationDetails.DeviceInfo, ex);
                    }
                    finally
                    {
                        tcpClient?.Close();
                        // Setting the event in finally releases the listen loop even when reading
                        // fails, so the loop can accept the next client.
                        _doneEvent.Set();
                    }
                }
            }
        }

        public void Stop()
        {
            // The flag is cleared before the event is set, so the released loop exits instead of
            // starting another accept.
            _isRunning = false;
            _doneEvent.Set();
            _tcpListener.Stop();
        }
    }
}
