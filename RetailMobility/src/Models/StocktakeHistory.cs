/*
 * Holds one counted level joined with its item for the history lists. Only Location and Count
 * notify, so a later change to Code, Description or Uploaded does not refresh a bound row. The
 * full constructor fills the backing fields directly, so building a row raises no events.
 */
using System;
using System.ComponentModel;

namespace RetailMobility.Models
{
    /// <summary>
    /// One counted stock level joined with its item, as the history lists show it. Location and
    /// Count raise PropertyChanged, since an edited row stays on screen.
    /// </summary>
    public class StocktakeHistory : INotifyPropertyChanged
    {
        private int m_intLocation;
        private int m_intCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ItemID { get; set; }
        public Guid LevelID { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Uploaded { get; set; }

        public int Location
        {
            get { return m_intLocation; }
            set
            {
                // Notifies on every set, even when the value is unchanged. With no subscriber, the
                // null-conditional call does nothing.
                m_intLocation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Location)));
            }
        }

        public int Count
        {
            get { return m_intCount; }
            set
            {
                m_intCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            }
        }

        public StocktakeHistory()
        {
        }

        public StocktakeHistory(int intItemID, Guid gLevelID, int intLocation, string strCode, string strDescription, int intCount, bool blnUploaded)
        {
            ItemID = intItemID;
            LevelID = gLevelID;
            // Writing the backing fields instead of the properties keeps PropertyChanged from
            // firing while the object is still being built.
            m_intLocation = intLocation;
            Code = strCode;
            Description = strDescription;
            m_intCount = intCount;
            Uploaded = blnUploaded;
        }
    }
}
