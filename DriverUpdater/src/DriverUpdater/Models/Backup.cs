/*
 * Holds one driver backup: the zip it lives in, when it was taken, and the identity of the
 * backed-up driver. SelectedForRestore is the only property that raises PropertyChanged, so it is
 * the only one a bound view sees change after the object is first shown.
 */
using System;
using System.ComponentModel;

namespace DriverUpdater.Models
{
    /// <summary>A driver backup zip with the data of the driver it holds (Backups.xml).</summary>
    public class Backup : INotifyPropertyChanged
    {
        private bool selectedForRestore;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime BackupDateTaken { get; set; }
        public string BackupFilename { get; set; }
        public string DriverInfFilename { get; set; }
        public string DriverInfSection { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public string DriverVersion { get; set; }
        public string DevInst { get; set; }
        public string ClassGuid { get; set; }

        public bool SelectedForRestore
        {
            get => selectedForRestore;
            set
            {
                // Raises PropertyChanged on every set, even when the value has not changed, so a
                // restore list bound to it is refreshed on each toggle.
                selectedForRestore = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedForRestore)));
            }
        }
    }
}
