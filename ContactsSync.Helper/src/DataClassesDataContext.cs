using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ContactsSync.Helper
{
    /// <summary>The contacts sync database (schema: Schema/ContactsSync.sql).</summary>
    [Database(Name = "ContactsSync")]
    public class DataClassesDataContext : DataContext
    {
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public DataClassesDataContext(IDbConnection connection) : base(connection, mappingSource)
        {
        }

        public Table<CalenderSyncResourceContactList> CalenderSyncResourceContactLists =>
            GetTable<CalenderSyncResourceContactList>();

        /// <summary>The ids of the resources that the user has enabled for the mailbox of resource ressID.</summary>
        public IEnumerable<GetUserResourceContactListResult> GetUserResourceContactList(int? ressID, int? userID)
        {
            return ExecuteQuery<GetUserResourceContactListResult>(
                "SELECT ResourceId FROM CalenderSyncUserResourceContact WHERE RessID = {0} AND UserID = {1} AND Enabled = 1 ORDER BY ResourceId",
                ressID, userID);
        }
    }

    public class GetUserResourceContactListResult
    {
        [Column]
        public int ResourceId { get; set; }
    }

    [Table(Name = "CalenderSyncResourceContactList")]
    public class CalenderSyncResourceContactList
    {
        [Column(IsPrimaryKey = true)]
        public int ResourceId { get; set; }

        [Column]
        public int ResourceTypeId { get; set; }

        [Column(CanBeNull = false)]
        public string ResourceName { get; set; }

        [Column]
        public string PostTitle { get; set; }

        [Column]
        public string CompanyName { get; set; }

        [Column]
        public string Email { get; set; }

        [Column]
        public string Telephone1 { get; set; }

        [Column]
        public string Telephone2 { get; set; }

        [Column]
        public string MobilePhone { get; set; }

        [Column]
        public string CompanyTelephone { get; set; }

        [Column]
        public string CompanyAddressLine1 { get; set; }

        [Column]
        public string CompanyPostCode { get; set; }

        [Column]
        public string CompanyCountry { get; set; }

        [Column]
        public string WebAddress { get; set; }

        [Column]
        public DateTime? ResourceLastUpdated { get; set; }
    }
}
