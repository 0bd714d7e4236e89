/*
 * Acts as the plug-in's entry object for the host. Initialise stores the host and system
 * interfaces, and each other member passes its call to the Mobotix command invoker, the persisted
 * connection or a new video viewer. Both interfaces are kept in static state, so all instances
 * share them and the latest Initialise call wins.
 */
using System;
using IXLAVO.Integration.Util;
using IXLAVO.Integriti.Integration.Interface;

namespace MobotixPlugin.PluginDescription
{
    /// <summary>
    /// The description that MobotixPluginHost hands to the host; the host calls the plugin
    /// through it.
    /// </summary>
    public class Plugin : IPluginDescription
    {
        public static ISystemInterface IntegritiSystemInterface { get; private set; }

        public void Initialise(IHostInterface hostInterface, ISystemInterface systemInterface)
        {
            IntegritiSystemInterface = systemInterface;
            HostInterfaceProvider.HostInterface = hostInterface;
        }

        /// <summary>
        /// The command data is the XML of a BaseCommand.
        /// </summary>
        public bool InvokeCommand(DeviceInfo deviceInfo, int commandType, string commandData)
        {
            // The int is cast without a range check, so an undefined number such as 99 still
            // reaches the invoker as a MobotixCommandType.
            return MobotixCommandInvoker.InvokeCommand(deviceInfo, (MobotixCommandType)commandType, IntegrationSerializeHelper.DeserializeItem<BaseCommand>(commandData));
        }

        public void BeginPersistedConnection(DeviceInfo deviceInfo)
        {
            MobotixPersistedConnection.BeginPersistedConnection(deviceInfo);
        }

        public void StopPersistedConnection(Guid deviceId)
        {
            MobotixPersistedConnection.StopPersistedConnection(deviceId);
        }

        public bool PersistedConnectionEnabled(Guid deviceId)
        {
            return MobotixPersistedConnection.PersistedConnectionEnabled(deviceId);
        }

        public IDeviceViewer CreateViewer(DeviceInfo deviceInfo)
        {
            // Each call builds a new viewer, and Plugin keeps no reference to it.
            return new MobotixVideoViewer(deviceInfo);
        }
    }
}
