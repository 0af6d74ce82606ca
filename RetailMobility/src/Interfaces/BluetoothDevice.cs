namespace RetailMobility.Interfaces
{
    /// <summary>
    /// A paired Bluetooth device: its address and name.
    /// </summary>
    public class BluetoothDevice
    {
        public string Address { get; }
        public string Name { get; }

        public BluetoothDevice(string strAddress, string strName)
        {
            Address = strAddress;
            Name = strName;
        }
    }
}
