/*
 * Wraps Honeywell AIDC barcode readers: readers are created once per name and cached, one is
 * selected and opened, configured with a fixed set of symbologies, and later enabled, disabled or
 * closed. Scan events from a reader are re-posted to the synchronization context captured when
 * this object was built, so handlers run there. Open, close, enable and disable are async void, so
 * callers cannot await them, and an exception thrown after an await is not returned to the caller.
 * Dispose releases all cached readers.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using Honeywell.AIDC.CrossPlatform;
using Xamarin.Forms;

namespace RetailMobility.Helpers
{
    public class HoneywellScanner : IDisposable
    {
        public delegate void OnBarcodeScannedDelegate(BarcodeDataArgs e);

        public delegate void OnReaderClosedDelegate();

        public delegate void OnReaderOpenedDelegate();

        private const string DEFAULT_READER_KEY = "default";

        public event OnBarcodeScannedDelegate OnBarcodeScanned;

        public event OnReaderOpenedDelegate OnReaderOpened;

        public event OnReaderClosedDelegate OnReaderClosed;

        /// <summary>
        /// Captured at construction, so the object must be created on a thread that has a
        /// synchronization context; if this is null, every scan callback fails when it posts.
        /// </summary>
        private readonly SynchronizationContext mUIContext = SynchronizationContext.Current;

        private readonly Dictionary<string, BarcodeReader> mBarcodeReaders;

        /// <summary>
        /// The reader that open, close, enable and disable act on; OpenBarcodeReader sets it, and
        /// it is kept after a close.
        /// </summary>
        private BarcodeReader mSelectedReader;

        private bool mSoftContinuousScanStarted;

        private bool mSoftOneShotScanStarted;

        public HoneywellScanner()
        {
            mBarcodeReaders = new Dictionary<string, BarcodeReader>();

        }

        /// <summary>
        /// Returns the cached reader for a name, creating and caching it on first request;
        /// "default" and null both map to the key "default", and that reader is created with a null
        /// name. The scan handler is attached only at creation, because later requests get the
        /// cached instance.
        /// </summary>
        public BarcodeReader GetBarcodeReader(string readerName)
        {
            BarcodeReader barcodeReader = null;

            if (readerName == DEFAULT_READER_KEY)
            {
                readerName = null;
            }

            if (readerName == null)
            {
                if (mBarcodeReaders.ContainsKey(DEFAULT_READER_KEY))
                {
                    barcodeReader = mBarcodeReaders[DEFAULT_READER_KEY];
                }
            }
            else
            {
                if (mBarcodeReaders.ContainsKey(readerName))
                {
                    barcodeReader = mBarcodeReaders[readerName];
                }
            }

            if (barcodeReader == null)
            {
                barcodeReader = new BarcodeReader(readerName);
                barcodeReader.BarcodeDataReady += MBarcodeReader_BarcodeDataReady;

                if (readerName == null)
                {
                    mBarcodeReaders.Add(DEFAULT_READER_KEY, barcodeReader);
                }
                else
                {
                    mBarcodeReaders.Add(readerName, barcodeReader);
                }
            }

            return barcodeReader;
        }

        /// <summary>
        /// A reader that is already open is left as is: settings are not reapplied and
        /// OnReaderOpened is not raised again.
        /// </summary>
        public async void OpenBarcodeReader(string strReaderName = DEFAULT_READER_KEY)
        {
            mSelectedReader = GetBarcodeReader(strReaderName);

            if (!mSelectedReader.IsReaderOpened)
            {
                BarcodeReaderBase.Result result = await mSelectedReader.OpenAsync();
                if (result.Code == BarcodeReaderBase.Result.Codes.SUCCESS || result.Code == BarcodeReaderBase.Result.Codes.READER_ALREADY_OPENED)
                {
                    // The settings call is not awaited, so OnReaderOpened can fire before the
                    // symbology settings have been applied on the device.
                    SetScannerAndSymbologySettings();
                    OnReaderOpened?.Invoke();
                }
                else
                {
                    throw new Exception("OpenAsync failed. Code:" + result.Code.ToString() + " Message:" + result.Message);
                }
            }
        }

        public async void CloseBarcodeReader()
        {
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                // A running software-triggered scan is released first, and both flags are cleared
                // before the reader is closed.
                if (mSoftOneShotScanStarted || mSoftContinuousScanStarted)
                {
                    await mSelectedReader.SoftwareTriggerAsync(false);

                    mSoftOneShotScanStarted = false;
                    mSoftContinuousScanStarted = false;
                }

                BarcodeReaderBase.Result result = await mSelectedReader.CloseAsync();

                if (result.Code == BarcodeReaderBase.Result.Codes.SUCCESS)
                {
                    OnReaderClosed?.Invoke();
                }
                else
                {
                    throw new Exception("CloseAsync failed. Code:" + result.Code.ToString() + " Message:" + result.Message);
                }
            }
        }

        /// <summary>
        /// Like DisableBarcodeReader, this does nothing unless a reader was opened through
        /// OpenBarcodeReader and is still open; a failed result code throws.
        /// </summary>
        public async void EnableBarcodeReader()
        {
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                BarcodeReaderBase.Result result = await mSelectedReader.EnableAsync(true);
                if (result.Code != BarcodeReaderBase.Result.Codes.SUCCESS)
                {
                    throw new Exception("EnableAsync failed. Code:" + result.Code.ToString() + " Message:" + result.Message);
                }
            }
        }

        public async void DisableBarcodeReader()
        {
            if (mSelectedReader != null && mSelectedReader.IsReaderOpened)
            {
                // Passing false disables scanning without closing the reader, so
                // EnableBarcodeReader can turn it back on.
                BarcodeReaderBase.Result result = await mSelectedReader.EnableAsync(false);

                if (result.Code != BarcodeReaderBase.Result.Codes.SUCCESS)
                {
                    throw new Exception("DisableAsync failed. Code:" + result.Code.ToString() + " Message:" + result.Message);
                }
            }
        }

        private void MBarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
        {
            // Posting queues the invocation, so OnBarcodeScanned runs later on the captured
            // context rather than on the thread that raised the reader event.
            mUIContext.Post(_ =>
            {
                OnBarcodeScanned?.Invoke(e);
            }, null);
        }

        private async void SetScannerAndSymbologySettings()
        {
            try
            {
                if (mSelectedReader.IsReaderOpened)
                {
                    // Sets one-shot trigger mode and enables Code 128, Code 39, EAN-8, EAN-13,
                    // UPC-A, Interleaved 2 of 5 (up to length 100) and RSS Expanded; the EAN-8,
                    // EAN-13 and UPC-A codes are sent with their check digits.
                    Dictionary<string, object> scannerSettings = new Dictionary<string, object>
                    {
                        { mSelectedReader.SettingKeys.TriggerScanMode, mSelectedReader.SettingValues.TriggerScanMode_OneShot },
                        { mSelectedReader.SettingKeys.Code128Enabled, true },
                        { mSelectedReader.SettingKeys.Code39Enabled, true },
                        { mSelectedReader.SettingKeys.Ean8Enabled, true },
                        { mSelectedReader.SettingKeys.Ean8CheckDigitTransmitEnabled, true },
                        { mSelectedReader.SettingKeys.Ean13Enabled, true },
                        { mSelectedReader.SettingKeys.Ean13CheckDigitTransmitEnabled, true },
                        { mSelectedReader.SettingKeys.UpcAEnable, true },
                        { mSelectedReader.SettingKeys.UpcACheckDigitTransmitEnabled, true },
                        { mSelectedReader.SettingKeys.Interleaved25Enabled, true },
                        { mSelectedReader.SettingKeys.Interleaved25MaximumLength, 100 },
                        { mSelectedReader.SettingKeys.RssExpandedEnabled, true },
                        { mSelectedReader.SettingKeys.Postal2DMode, mSelectedReader.SettingValues.Postal2DMode_Usps }
                    };

                    BarcodeReaderBase.Result result = await mSelectedReader.SetAsync(scannerSettings);
                    if (result.Code != BarcodeReaderBase.Result.Codes.SUCCESS)
                    {
                        throw new Exception("Symbology settings failed. Code:" + result.Code.ToString() + " Message:" + result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Symbology settings failed. Message:" + ex.Message, ex.InnerException);
            }
        }

        
        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Every cached reader is disposed, the selected one among them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (BarcodeReader brReader in mBarcodeReaders.Values)
                        brReader.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
