// Stand-in for the Honeywell AIDC scanner SDK (a device, not served here): a reader that opens,
// enables and closes; a read fed in by the host (the device's trigger) reaches every open, enabled
// reader as BarcodeDataReady, raised on a reader thread as the device does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Honeywell.AIDC.CrossPlatform
{
    /// <summary>
    /// One barcode reader of the device.
    /// </summary>
    public class BarcodeReader : BarcodeReaderBase, IDisposable
    {
        private static readonly List<BarcodeReader> m_lstOpenReaders = new List<BarcodeReader>();

        private readonly Dictionary<string, object> m_dicSettings = new Dictionary<string, object>();
        private bool m_blnEnabled;

        public event EventHandler<BarcodeDataArgs> BarcodeDataReady;

        public string ReaderName { get; }
        public bool IsReaderOpened { get; private set; }
        public BarcodeReaderSettingKeys SettingKeys { get; } = new BarcodeReaderSettingKeys();
        public BarcodeReaderSettingValues SettingValues { get; } = new BarcodeReaderSettingValues();

        /// <summary>
        /// A reader by name; null is the device's default reader.
        /// </summary>
        public BarcodeReader(string strReaderName)
        {
            ReaderName = strReaderName;
        }

        /// <summary>
        /// Opens the reader; it reads (is enabled) once open.
        /// </summary>
        public Task<Result> OpenAsync()
        {
            lock (m_lstOpenReaders)
            {
                if (IsReaderOpened)
                    return Task.FromResult(new Result(Result.Codes.READER_ALREADY_OPENED, "Reader already opened"));

                IsReaderOpened = true;
                m_blnEnabled = true;
                m_lstOpenReaders.Add(this);
            }
            return Task.FromResult(new Result(Result.Codes.SUCCESS, string.Empty));
        }

        public Task<Result> CloseAsync()
        {
            lock (m_lstOpenReaders)
            {
                if (!IsReaderOpened)
                    return Task.FromResult(new Result(Result.Codes.READER_NOT_OPENED, "Reader not opened"));

                IsReaderOpened = false;
                m_blnEnabled = false;
                m_lstOpenReaders.Remove(this);
            }
            return Task.FromResult(new Result(Result.Codes.SUCCESS, string.Empty));
        }

        public Task<Result> EnableAsync(bool blnEnable)
        {
            lock (m_lstOpenReaders)
            {
                if (!IsReaderOpened)
                    return Task.FromResult(new Result(Result.Codes.READER_NOT_OPENED, "Reader not opened"));

                m_blnEnabled = blnEnable;
            }
            return Task.FromResult(new Result(Result.Codes.SUCCESS, string.Empty));
        }

        /// <summary>
        /// The software trigger: there is no scan engine here, so it only answers.
        /// </summary>
        public Task<Result> SoftwareTriggerAsync(bool blnOn)
        {
            return Task.FromResult(new Result(IsReaderOpened ? Result.Codes.SUCCESS : Result.Codes.READER_NOT_OPENED, string.Empty));
        }

        public Task<Result> SetAsync(Dictionary<string, object> dicSettings)
        {
            lock (m_lstOpenReaders)
            {
                if (!IsReaderOpened)
                    return Task.FromResult(new Result(Result.Codes.READER_NOT_OPENED, "Reader not opened"));

                foreach (KeyValuePair<string, object> kvpSetting in dicSettings)
                    m_dicSettings[kvpSetting.Key] = kvpSetting.Value;
            }
            return Task.FromResult(new Result(Result.Codes.SUCCESS, string.Empty));
        }

        /// <summary>
        /// The trigger: hands a read to every open, enabled reader, on a reader thread. Answers how
        /// many readers took it.
        /// </summary>
        public static int FeedScan(string strData, string strSymbologyName)
        {
            List<BarcodeReader> lstTargets = new List<BarcodeReader>();
            lock (m_lstOpenReaders)
            {
                foreach (BarcodeReader brReader in m_lstOpenReaders)
                    if (brReader.m_blnEnabled)
                        lstTargets.Add(brReader);
            }

            foreach (BarcodeReader brReader in lstTargets)
                Task.Run(() => brReader.BarcodeDataReady?.Invoke(brReader, new BarcodeDataArgs(strData, strSymbologyName)));

            return lstTargets.Count;
        }

        public void Dispose()
        {
            CloseAsync();
        }
    }
}
