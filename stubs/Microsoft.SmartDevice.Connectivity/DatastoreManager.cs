// Stand-in for Microsoft.SmartDevice.Connectivity (see Emulator.cs): the datastore knows one platform,
// "Windows Phone 7", with the emulator (its default device) and a phone.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.SmartDevice.Connectivity
{
    public class DatastoreManager
    {
        public DatastoreManager(int lcid)
        {
        }

        public Collection<Platform> GetPlatforms()
        {
            return new Collection<Platform> { new Platform() };
        }
    }

    public class Platform
    {
        private static readonly Guid EmulatorId = new Guid("9f9d8d5c-3e2b-4b8e-9a51-7c0e1f2a6b01");
        private static readonly Guid PhoneId = new Guid("9f9d8d5c-3e2b-4b8e-9a51-7c0e1f2a6b02");

        private readonly Collection<Device> _devices;

        internal Platform()
        {
            _devices = new Collection<Device>
                {
                    new Device(this, EmulatorId, "Windows Phone Emulator", true),
                    new Device(this, PhoneId, "Windows Phone Device", false)
                };
        }

        public string Name
        {
            get { return "Windows Phone 7"; }
        }

        public Collection<Device> GetDevices()
        {
            return _devices;
        }

        public Guid GetDefaultDeviceId()
        {
            return EmulatorId;
        }

        public Device GetDevice(Guid id)
        {
            return _devices.First(device => device.Id == id);
        }
    }
}
