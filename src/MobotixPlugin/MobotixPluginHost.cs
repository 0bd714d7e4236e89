/*
 * Exposes the plugin to the host as a single descriptor built by DescriptionFactory.Create.
 */
using System.Collections.Generic;
using DataCodec;
using IXLAVO.Integriti.Integration.Interface;

namespace MobotixPlugin
{
    public class MobotixPluginHost : IPluginHost
    {
        public List<IPluginDescription> GetPluginDescriptors()
        {
            return new List<IPluginDescription> { DescriptionFactory.Create() };
        }
    }
}
