namespace ContactsSync.Helper
{
    /// <summary>
    /// A resource whose mailbox receives the resource contacts: its mail-server logon and the sync
    /// state that the last sync left (empty for a full resync).
    /// </summary>
    public class Ress
    {
        public int RessID { get; set; }

        public string CalendarImportUser { get; set; }

        /// <summary>Encrypted, see <see cref="Util.DecryptString"/>.</summary>
        public string CalendarImportPassword { get; set; }

        /// <summary>The mail server; empty means the shared server of the sync.</summary>
        public string CalenderSyncServerURL { get; set; }

        public string ContactSyncKey { get; set; }
    }
}
