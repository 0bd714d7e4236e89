using IXLAVO.Integration.Util;
using System.ComponentModel;
using System.Linq;

namespace MobotixPlugin.PluginDescription
{
    /// <summary>
    /// This is a description of the commands that are available to a plugin.
    /// Commands are usually setting an output on a certain device to a specific state
    /// </summary>
    [TypeConverter(typeof(CommandTypeConverter))]
    public enum MobotixCommandType
    {
        /// <summary>
        /// Simulate a click from the button - send a Mobotix event
        /// </summary>
        [Description("Send Event")]
        [CommandDataType(typeof(MobotixEventCommand))]
        [CommandSupportedDeviceTypes(IXLAVO.Integriti.Integration.Interface.InterfaceTypes.DeviceType.Camera)]
        SendEvent = 1,

        /// <summary>
        /// Set the state of an output (eg. relay)
        /// </summary>
        [Description("Set Output State")]
        [CommandDataType(typeof(MobotixSetOutputCommand))]
        [CommandSupportedDeviceTypes(IXLAVO.Integriti.Integration.Interface.InterfaceTypes.DeviceType.Camera)]
        SetOutputState = 2,
    }
}
