/*
 * Gives DataCodec a Translate that returns its text unchanged and a factory creating a new Plugin
 * description.
 */
using IXLAVO.Integriti.Integration.Interface;
using MobotixPlugin.PluginDescription;
namespace DataCodec {
    internal static class TextResources { internal static string Translate(string text) { return text; } }
    internal static class DescriptionFactory { internal static IPluginDescription Create() { return new Plugin(); } }
}
