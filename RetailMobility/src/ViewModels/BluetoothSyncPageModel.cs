/*
 * Lists the paired Bluetooth devices. When one is picked, it connects, writes a four-byte value,
 * runs the global sync over the stream and then leaves the page, using the base helpers for busy
 * state and error alerts.
 */
using RetailMobility.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;

namespace RetailMobility.ViewModels
{
    public class BluetoothSyncPageModel : BasePageModel
    {
        private ObservableCollection<BluetoothDevice> m_ocAvailableDevices;
        public ObservableCollection<BluetoothDevice> AvailableDevices { get { return m_ocAvailableDevices; } } 

        /// <summary>
        /// The getter always returns null, so raising the change after a pick lets a bound list
        /// read back an empty selection.
        /// </summary>
        public BluetoothDevice SelectedDevice
        {
            get { return null; }
            set
            {
                RaisePropertyChanged(nameof(SelectedDevice));
                if (value != null)
                    OnDeviceSelected(value);
            }
        }

        public BluetoothSyncPageModel()
        {
            m_ocAvailableDevices = new ObservableCollection<BluetoothDevice>(BluetoothStream.GetPairedDevices());
        }

        private async void OnDeviceSelected(BluetoothDevice bdDevice)
        {
            try
            {
                ScreenLoading("Please Wait...");
                await Task.Delay(10);

                // The using block disposes the stream even when the sync throws; in that case the
                // pop is skipped and the error is shown.
                using (BluetoothStream bsStream = await BluetoothStream.Connect(bdDevice.Address, Guid.Parse("0000ff00-8288-453e-a960-13003f7eff25")))
                {
                    // Writes the integer 4 as four bytes in the machine's byte order before the
                    // sync starts.
                    bsStream.Write(BitConverter.GetBytes(4), 0, 4);
                    await Helpers.Globals.SyncServer.BluetoothSync(bsStream);
                }

                // After a successful sync the page returns to the one that opened it.
                await CoreMethods.PopPageModel(null);
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                ScreenFinished();
            }
        }
    }
}
