/*
 * Runs commands against Mobotix cameras and keeps long-lived listener connections for each device.
 * InvokeCommand reads the camera settings from the device data and logs the command to monitor
 * points. It then sends a TCP message or an HTTP request to the camera. MobotixPersistedConnection
 * keeps two static dictionaries keyed by device id, one for active and one for unresponding
 * connections. A new connection starts its listeners and moves to the unresponding set on failure;
 * a timer callback retries those entries and moves successes back. Stopping removes the device
 * from both sets and stops any running listeners.
 */
using DataCodec;
using IXLAVO.Integration.Util;
using IXLAVO.Integriti.Integration.Interface;
using static IXLAVO.Integriti.Integration.Interface.InterfaceTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobotixPlugin.PluginDescription
{
    public static class MobotixCommandInvoker
    {
        /// <summary>
        /// Returns true for both handled command types. Any other MobotixCommandType throws, so
        /// adding a command type needs a new case here. commandData must be the command class that
        /// matches commandType, because it is cast with as and then used directly.
        /// </summary>
        public static bool InvokeCommand(DeviceInfo deviceInfo, MobotixCommandType commandType, BaseCommand commandData)
        {
            Utilities.IRLog(HostInterfaceProvider.HostInterface, 17, false);

            // The camera settings are deserialized again on each call, so changes to the device
            // data take effect on the next command.
            MobotixCameraData mobotixDeviceData = IntegrationSerializeHelper.DeserializeItem<MobotixCameraData>(deviceInfo.DeviceData);

            LoggingOracle logging = Utilities.CreateLoggingOracle(Plugin.IntegritiSystemInterface, HostInterfaceProvider.HostInterface, mobotixDeviceData.LoggingOptions);

            switch (commandType)
            {
                case MobotixCommandType.SendEvent:
                    MobotixEventCommand eventCommand = commandData as MobotixEventCommand;
                    logging.WriteToMonitorPoints(deviceInfo, commandType.GetEnumDescription(), $"MOBOTIX SEND EVENT COMMAND: {eventCommand.Message}");

                    // The message goes to the camera's configured IP address and SendPort. The
                    // logging oracle is passed along so the helper can report send problems.
                    MobotixHelpers.SendTcpMessage(mobotixDeviceData.IpAddress, mobotixDeviceData.SendPort, eventCommand.Message, logging);

                    return true; /*No errors*/
                case MobotixCommandType.SetOutputState:
                    MobotixSetOutputCommand setOutputCommand = commandData as MobotixSetOutputCommand;
                    logging.WriteToMonitorPoints(deviceInfo, commandType.GetEnumDescription(), $"Mobotix setoutput command received: Switch:{setOutputCommand.State} Duration:{setOutputCommand.Time} Output:{setOutputCommand.OutMask}");

                    if (setOutputCommand.State)
                    {
                        // When Time is greater than zero, a query part carrying Time is appended.
                        // For example, Time 5 with OutMask 1 yields Output1 followed by that
                        // suffix, and Time 0 adds nothing. The camera's username and password are
                        // sent with the request.
                        MobotixHelpers.SendWebRequest($"http://{mobotixDeviceData.IpAddress}/Output{setOutputCommand.OutMask}{(setOutputCommand.Time > 0 ? $"? i{setOutputCommand.Time}" : "")}", "", mobotixDeviceData.Username, mobotixDeviceData.Password);
                    }
                    else
                    {
                        MobotixHelpers.SendWebRequest($"http://{mobotixDeviceData.IpAddress}/Output {setOutputCommand.OutMask}{(setOutputCommand.Time > 0 ? $"? i{setOutputCommand.Time}" : "")}", "", mobotixDeviceData.Username, mobotixDeviceData.Password);
                    }

                    return true;
                default:
                    throw new Exception($"RMCommand {commandType.GetEnumDescription()} not handled in integration");
            }
        }

    }


    /// <summary>
    /// State is static and shared by all devices. A device id is meant to be in at most one of the
    /// two dictionaries at a time, and PersistedConnectionEnabled checks both.
    /// </summary>
    public class MobotixPersistedConnection
    {
        public class MobotixConnectionDetails : ConnectionDetails
        {
            public MobotixCameraData LoginDetails { get; set; }

            /// <summary>
            /// Defaults to an empty list, so it is never null even before the camera data is
            /// parsed.
            /// </summary>
            public List<MobotixAlarmType> ValidAlarmTypes { get; set; } = new List<MobotixAlarmType>();

            public MobotixIPNotifyListener IPNotifyListener { get; set; }

            public MobotixAlarmUpdateListener AlarmUpdateListener { get; set; }
        }


        /// <summary>
        /// Holds devices whose listeners started successfully. Entries are added before
        /// initialization so HandleBadConnection can find them and move them.
        /// </summary>
        public static Dictionary<Guid, MobotixConnectionDetails> s_activePersistedConnections = new Dictionary<Guid, MobotixConnectionDetails>();
        /// <summary>
        /// Devices waiting for a retry. It is read and written under s_lockObject because the timer
        /// callback walks it.
        /// </summary>
        private static Dictionary<Guid, MobotixConnectionDetails> s_unrespondingConnections = new Dictionary<Guid, MobotixConnectionDetails>();
        private static Object s_lockObject = new Object();
        /// <summary>
        /// The timer callback is OnPersistedConnectionCheckSingle, which retries every unresponding
        /// device.
        /// </summary>
        private static ConnectionTimer s_reconnectionCheckTimer = new ConnectionTimer(OnPersistedConnectionCheckSingle, null, null, 60000);

        private static IHostInterface HostInterface { get { return IXLAVO.Integration.Util.HostInterfaceProvider.HostInterface; } }

        public static bool PersistedConnectionEnabled(Guid deviceId)
        {
            return s_activePersistedConnections.ContainsKey(deviceId) || s_unrespondingConnections.ContainsKey(deviceId);
        }

        /// <summary>
        /// Does nothing if the device is already active or waiting for a retry, so repeated calls
        /// do not start duplicate listeners.
        /// </summary>
        public static void BeginPersistedConnection(DeviceInfo deviceInfo)
        {
            if (PersistedConnectionEnabled(deviceInfo.Id))
                return;

            MobotixConnectionDetails connectionDetails = InitializeMobotixConnectionDetails(deviceInfo);

            // This must happen before initialization, because HandleBadConnection returns early
            // unless the id is in the active dictionary.
            s_activePersistedConnections[connectionDetails.Id] = connectionDetails;

            if (!InitializeMobotixConnection(connectionDetails))
                HandleBadConnection(connectionDetails);
        }

        private static MobotixConnectionDetails InitializeMobotixConnectionDetails(DeviceInfo deviceInfo)
        {
            MobotixCameraData mobotixDeviceData = IXLAVO.Integriti.Integration.Interface.IntegrationSerializeHelper.DeserializeItem<MobotixCameraData>(deviceInfo.DeviceData);

            MobotixPersistedConnection.MobotixConnectionDetails intializationDetails = new MobotixPersistedConnection.MobotixConnectionDetails();

            intializationDetails.LoginDetails = mobotixDeviceData;

            intializationDetails.Id = deviceInfo.Id;

            intializationDetails.DeviceInfo = deviceInfo;

            // The alarm types come from the comma separated ValidAlarms setting in the camera
            // data.
            intializationDetails.ValidAlarmTypes = Misc.ConvertCommaSeparatedStringToEnumList<MobotixAlarmType>(mobotixDeviceData.ValidAlarms);

            // Each connection keeps its own logging oracle, built from the camera's
            // LoggingOptions, and reuses it for comms events and listener logs.
            intializationDetails.Logging = Utilities.CreateLoggingOracle(Plugin.IntegritiSystemInterface, HostInterfaceProvider.HostInterface, mobotixDeviceData.LoggingOptions);
             
            return intializationDetails;
        }

        /// <summary>
        /// Returns false and logs the exception if starting a listener throws. A camera with both
        /// listeners disabled still counts as a success.
        /// </summary>
        private static bool InitializeMobotixConnection(MobotixConnectionDetails connectionDetails)
        {
            bool success = false;

            try
            {
                VerifyAndFormatLoginData(connectionDetails);

                success = true;

                connectionDetails.Logging.CommsConfirmed(connectionDetails.DeviceInfo);
            }
            catch (Exception ex)
            {
                connectionDetails.Logging.LogError(connectionDetails.DeviceInfo, ex);
            }

            return success;
        }

        /// <summary>
        /// If the alarm update listener fails to start, the IP notify listener may already be
        /// running. It stays attached to the details until StopPersistedConnection clears it.
        /// </summary>
        private static void VerifyAndFormatLoginData(MobotixConnectionDetails connectionDetails)
        {
            if (connectionDetails.LoginDetails.EnableIPNotify)
            {
                connectionDetails.IPNotifyListener = new MobotixIPNotifyListener(connectionDetails);
                connectionDetails.IPNotifyListener.Start();
                connectionDetails.Logging.Log(LogLevel.Info, $"Connected to listener for Mobotix Camera {connectionDetails.DeviceInfo.Name}");
            }

            if (connectionDetails.LoginDetails.EnableAlarmUpdate)
            {
                connectionDetails.AlarmUpdateListener = new MobotixAlarmUpdateListener(connectionDetails);
                connectionDetails.AlarmUpdateListener.Start();
                connectionDetails.Logging.Log(LogLevel.Info, $"Connected to listener for Mobotix Camera {connectionDetails.DeviceInfo.Name}");
            }
        }

        /// <summary>
        /// Works whether the device is active, unresponding or unknown. Listeners are stopped only
        /// for active entries, since unresponding entries were already stopped when they failed.
        /// </summary>
        public static void StopPersistedConnection(Guid deviceId)
        {
            MobotixConnectionDetails unresponceDetails;
            MobotixConnectionDetails persistedDetails;

            //Persisted connection found, but had a connection error when starting.
            lock (s_lockObject)
            {
                if (s_unrespondingConnections.TryGetValue(deviceId, out unresponceDetails))
                    s_unrespondingConnections.Remove(deviceId);

                // Persisted connection found (may be null if none exists).
                if (s_activePersistedConnections.TryGetValue(deviceId, out persistedDetails))
                {
                    StopPersistedConnection(persistedDetails);
                    s_activePersistedConnections.Remove(deviceId);
                }
            }

            // The active entry is preferred for logging. If the id was in neither dictionary, both
            // are null and nothing is logged.
            MobotixConnectionDetails logDetails = (persistedDetails ?? unresponceDetails);

            //Only write to the logs, if we have a plugin device connected.
            if (logDetails != null)
            {
                logDetails.Logging.CommsStopped(logDetails.DeviceInfo);
            }
        }

        /// <summary>
        /// Each listener reference is set to null after stopping, so calling this twice on the same
        /// details is harmless.
        /// </summary>
        private static void StopPersistedConnection(MobotixConnectionDetails mobotixConnectionDetails)
        {
            if (mobotixConnectionDetails.IPNotifyListener != null)
            {
                mobotixConnectionDetails.IPNotifyListener.Stop();
                mobotixConnectionDetails.IPNotifyListener = null;
                mobotixConnectionDetails.Logging.Log(LogLevel.Info, $"Disconnected Listener for Mobotix Camera {mobotixConnectionDetails.DeviceInfo.Name}");
            }
            if (mobotixConnectionDetails.AlarmUpdateListener != null)
            {
                mobotixConnectionDetails.AlarmUpdateListener.Stop();
                mobotixConnectionDetails.AlarmUpdateListener = null;
                mobotixConnectionDetails.Logging.Log(LogLevel.Info, $"Disconnected Listener for Mobotix Camera {mobotixConnectionDetails.DeviceInfo.Name}");
            }

        }

        /// <summary>
        /// Stops the listeners first, so a partly started connection does not leave one listener
        /// running while it waits for a retry.
        /// </summary>
        private static void HandleBadConnection(MobotixConnectionDetails connectionDetails, bool logException = false)
        {
            StopPersistedConnection(connectionDetails);

            //Log exception
            if (logException)
                connectionDetails.Logging.LogError(connectionDetails.DeviceInfo);

            // Details that are not in the active set are not queued, so a device stopped elsewhere
            // is not brought back by the timer.
            if (!s_activePersistedConnections.ContainsKey(connectionDetails.Id))
                return;

            s_activePersistedConnections.Remove(connectionDetails.Id);

            //Add connection to unresponding for reconnection check operation.
            lock (s_lockObject)
            {
                s_unrespondingConnections[connectionDetails.Id] = connectionDetails;
            }

            // Re-arms the check timer so the new unresponding entry gets picked up by
            // OnPersistedConnectionCheckSingle.
            s_reconnectionCheckTimer.Change(10000, 60000);
        }

        private static void OnPersistedConnectionCheckSingle(object sender)
        {
            lock (s_lockObject)
            {
                // The values are copied with ToList because the loop removes entries from the
                // dictionary, which would break a live enumeration.
                foreach (MobotixConnectionDetails disconnectedDetails in s_unrespondingConnections.Values.ToList())
                {
                    try
                    {
                        if (InitializeMobotixConnection(disconnectedDetails))
                        {
                            s_unrespondingConnections.Remove(disconnectedDetails.Id);
                            s_activePersistedConnections[disconnectedDetails.Id] = disconnectedDetails;
                            disconnectedDetails.Logging.CommsRestored(disconnectedDetails.DeviceInfo);
                        }
                        else
                        {
                            // On failure the entry stays in the unresponding set for the next
                            // tick. Any listener that started is stopped so the next attempt
                            // begins clean.
                            StopPersistedConnection(disconnectedDetails);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
