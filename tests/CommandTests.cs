/*
 * Tests command handling through the description the host receives. It checks the command types'
 * display labels, the error for an undefined command number, and the SendEvent and SetOutputState
 * paths, which are expected to do their first steps and then fail with
 * TypeInitializationException. Devices point at the loopback address through RecordingHost.Device,
 * and commands travel as XML, as the host would send them.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using IXLAVO.Integriti.Integration.Interface;
using MobotixPlugin.PluginDescription;
using Xunit;

namespace MobotixPlugin.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// T is inferred as BaseCommand, so the XML is written for the same type that Plugin
        /// deserialises.
        /// </summary>
        private static string Xml(BaseCommand command) => IntegrationSerializeHelper.SerializeItem(command);

        [Fact]
        public void CommandTypesShowTheirLabels()
        {
            // Called only to initialise the plug-in with a host, and the returned description is
            // not needed here.
            new RecordingHost().Describe();
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(MobotixCommandType));

            // A default EnumConverter would give the bare name SendEvent, so this passes only if
            // the type's converter returns its spaced label.
            Assert.Equal("Send Event", converter.ConvertToString(MobotixCommandType.SendEvent));
            Assert.Equal("Set Output State", converter.ConvertToString(MobotixCommandType.SetOutputState));
        }

        [Fact]
        public void UnknownCommandThrowsNamingIt()
        {
            IPluginDescription description = new RecordingHost().Describe();

            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            var exception = Assert.Throws<Exception>(() => description.InvokeCommand(RecordingHost.Device(new MobotixCameraData()), 99, Xml(new MobotixEventCommand())));

            Assert.Contains("99", exception.Message);
        }

        /// <summary>
        /// The event goes to the command port and then stops at the hidden strings.
        /// </summary>
        [Fact]
        public void SendEventConnectsToSendPort()
        {
            var host = new RecordingHost();
            IPluginDescription description = host.Describe();
            var camera = new TcpListener(IPAddress.Loopback, RecordingHost.FreePort());
            camera.Start();
            try
            {
                var device = RecordingHost.Device(new MobotixCameraData { SendPort = ((IPEndPoint)camera.LocalEndpoint).Port });

                Assert.Throws<TypeInitializationException>(() => description.InvokeCommand(device, (int)MobotixCommandType.SendEvent, Xml(new MobotixEventCommand { Message = "hello" })));

                // Pending shows that a connection reached the port given as SendPort before the
                // call threw.
                Assert.True(camera.Pending());
                Assert.Contains("WriteToMonitorPoints Send Event MOBOTIX SEND EVENT COMMAND: hello", host.Lines);
            }
            finally
            {
                camera.Stop();
            }
        }

        /// <summary>
        /// A valid web address is built in both branches, so the request stops at the hidden
        /// strings and not at the address.
        /// </summary>
        [Fact]
        public void SetOutputBuildsAWebAddress()
        {
            IPluginDescription description = new RecordingHost().Describe();
            var device = RecordingHost.Device(new MobotixCameraData());

            foreach (bool state in new[] { true, false })
            {
                Assert.Throws<TypeInitializationException>(() => description.InvokeCommand(device, (int)MobotixCommandType.SetOutputState, Xml(new MobotixSetOutputCommand { OutMask = "1", State = state, Time = 5 })));
            }
        }
    }
}
