// Stand-in for the Plugin.DeviceInfo package (not served by any registry here): only the members
// the app calls, read from this machine (systemd's machine id and the OS description).
using System.IO;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
    }

    public static class CrossDeviceInfo
    {
        static readonly IDeviceInfo current = new DeviceInfo();

        public static IDeviceInfo Current => current;
    }

    class DeviceInfo : IDeviceInfo
    {
        public string Id => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";

        public string Model => RuntimeInformation.OSDescription;
    }
}
