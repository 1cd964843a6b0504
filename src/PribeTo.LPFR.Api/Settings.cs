/*
 * Holds application settings; Startup fills in defaults and then lets the "AppState" configuration
 * section overwrite them.
 */
namespace PribeTo.LPFR.Api
{
    public class Settings
    {
        public string Mrc { get; set; }
        public bool Testing { get; set; }
        public string StorageRootFolder { get; set; }
        public string Version { get; set; }
        public bool CheckLimit { get; set; }
        public string BackupLogLocation { get; set; }
        public int LogTimeLimit { get; set; }
    }

}
