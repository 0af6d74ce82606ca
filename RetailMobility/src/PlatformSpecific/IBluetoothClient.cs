using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RetailMobility.PlatformSpecific
{
    /// <summary>
    /// The device's Bluetooth adapter, resolved through DependencyService.
    /// </summary>
    public interface IBluetoothClient
    {
        /// <summary>
        /// The devices paired with this one.
        /// </summary>
        List<Interfaces.BluetoothDevice> GetPairedDevices();

        /// <summary>
        /// Opens a serial connection to a service of the device at the address.
        /// </summary>
        Task<IBluetoothStream> ConnectToDevice(string strDeviceAddress, Guid gServiceIdentifier);
    }
}
