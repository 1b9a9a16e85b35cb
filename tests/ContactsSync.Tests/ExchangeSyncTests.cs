using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using ContactsSync.Helper;
using ContactsSync.Provider;
using Independentsoft.Exchange;
using Microsoft.Data.SqlClient;
using Xunit;

namespace ContactsSync.Tests
{
    /// <summary>
    /// Exchange.Sync against a fresh local database and a fresh mailbox of the mail-server stand-in.
    /// Exchange keeps its caches per RessID for the process, so each test has its own RessID.
    /// </summary>
    public class ExchangeSyncTests : IDisposable
    {
        private const string Url = "http://127.0.0.1/";
        private static int lastRessId = 100;
        private readonly string database = Path.Combine(Path.GetTempPath(), "contactssync-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly Ress ress;

        public ExchangeSyncTests()
        {
            Exchange.ConnectionString = "Data Source=" + database;
            Exchange.AdminServerUrl = Url;
            ress = new Ress
            {
                RessID = Interlocked.Increment(ref lastRessId),
                CalendarImportUser = Guid.NewGuid().ToString("N") + "@test",
                CalendarImportPassword = Util.EncryptString("secret", "DecryptionKeyPlaceholder"),
            };
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "ContactsSync.sql")));
            for (int id = 1; id <= 3; id++)
            {
                Sql("INSERT INTO CalenderSyncResourceContactList (ResourceId, ResourceTypeId, ResourceName, ResourceLastUpdated) VALUES (@p0, 1, @p1, @p2)",
                    id, "Resource " + id, new DateTime(2024, 1, 1));
                Sql("INSERT INTO CalenderSyncUserResourceContact (RessID, UserID, ResourceId, Enabled) VALUES (@p0, @p0, @p1, @p2)",
                    ress.RessID, id, id != 3);
            }
        }

        public void Dispose() => File.Delete(database);

        [Fact]
        public void FirstSyncCreatesEnabledResourcesAndSecondUpdatesOnlyTheChangedOne()
        {
            Exchange.Sync(ress);
            var first = Contacts(Url);
            Assert.Equal(new[] { 1, 2 }, first.Select(x => x.GetRessId()));
            Assert.Equal("Resource 1", first[0].DisplayName);
            Assert.False(string.IsNullOrEmpty(ress.ContactSyncKey));

            Sql("UPDATE CalenderSyncResourceContactList SET ResourceName = 'Renamed', ResourceLastUpdated = @p0 WHERE ResourceId = 2", DateTime.Now.AddMinutes(1));
            Exchange.Sync(ress);
            var second = Contacts(Url);
            Assert.Equal(new[] { "Resource 1", "Renamed" }, second.Select(x => x.DisplayName));
            Assert.Equal(first[0].LastModifiedTime, second[0].LastModifiedTime);
            Assert.True(second[1].LastModifiedTime > first[1].LastModifiedTime);
        }

        [Fact]
        public void ResourceNoLongerEnabledIsRemoved()
        {
            Exchange.Sync(ress);
            Sql("UPDATE CalenderSyncUserResourceContact SET Enabled = 0 WHERE ResourceId = 1");
            Exchange.Sync(ress);
            Assert.Equal(new[] { 2 }, Contacts(Url).Select(x => x.GetRessId()));
        }

        [Fact]
        public void DuplicatesInTheMailboxAreCleanedUp()
        {
            var mailbox = Mailbox(Url);
            mailbox.CreateItem(new ItemCollection { Tagged(1), Tagged(1), Tagged(2) });
            ress.ContactSyncKey = mailbox.SyncItems(StandardFolder.Contacts, new PropertyPathCollection(), null).State;

            Exchange.Sync(ress);
            Assert.Equal(new[] { 1, 2 }, Contacts(Url).Select(x => x.GetRessId()));
        }

        [Fact]
        public void ChangedItemThatIsNoContactIsPassedOverByTheNextSync()
        {
            // E.g. a distribution list kept in the contacts folder.
            var mailbox = Mailbox(Url);
            ItemId list = mailbox.CreateItem(new Item());
            Exchange.Sync(ress);
            mailbox.UpdateItem(list, new PropertyCollection { new Property(Util.wbLastUpdated, "changed") }, ConflictResolution.AutoResolve);
            Sql("UPDATE CalenderSyncResourceContactList SET ResourceName = 'Renamed', ResourceLastUpdated = @p0 WHERE ResourceId = 2", DateTime.Now.AddMinutes(1));

            Exchange.Sync(ress);
            mailbox.DeleteItem(new ItemIdCollection { list });
            Assert.Equal(new[] { "Resource 1", "Renamed" }, Contacts(Url).Select(x => x.DisplayName));
        }

        [Fact]
        public void FullResyncAfterAnotherResourceSyncedReplacesStaleContacts()
        {
            Mailbox(Url).CreateItem(Tagged(1));
            Sql("UPDATE CalenderSyncResourceContactList SET ResourceName = 'Renamed' WHERE ResourceId = 1");
            Exchange.Sync(new Ress
            {
                RessID = Interlocked.Increment(ref lastRessId),
                CalendarImportUser = Guid.NewGuid().ToString("N") + "@test",
                CalendarImportPassword = ress.CalendarImportPassword,
            });

            Exchange.Sync(ress);
            Assert.Equal(new[] { "Renamed", "Resource 2" }, Contacts(Url).Select(x => x.DisplayName));
        }

        [Fact]
        public void ResourceServerUrlComesBeforeTheSharedOneAndGetsSchemeAndPath()
        {
            ress.CalenderSyncServerURL = "localhost:8443";
            Exchange.Sync(ress);
            Assert.Equal(2, Contacts("https://localhost:8443/").Count);
            Assert.Empty(Contacts(Url));
        }

        [Fact]
        public void DatesBeforeSqlServerMinimumAreRaised()
        {
            Assert.Equal(new DateTime(1900, 1, 1), DateTime.MinValue.ToMinimumSQLServerDateTime());
            Assert.Equal(new DateTime(2020, 5, 1), new DateTime(2020, 5, 1).ToMinimumSQLServerDateTime());
        }

        private Service Mailbox(string url) =>
            new Service(url + "EWS/Exchange.asmx", new NetworkCredential(ress.CalendarImportUser, "secret"));

        private List<Contact> Contacts(string url) =>
            Mailbox(url).FindItem(StandardFolder.Contacts,
                    new PropertyPathCollection { ItemPropertyPath.DisplayName, ItemPropertyPath.LastModifiedTime, Util.wbRessIdProp },
                    null, new IndexedPageView(0, IndexBasePoint.Beginning, 100))
                .Items.Cast<Contact>().OrderBy(x => x.GetRessId()).ToList();

        private static Contact Tagged(int resourceId)
        {
            var contact = new Contact { DisplayName = "Resource " + resourceId };
            contact.ExtendedProperties.Add(new ExtendedProperty(Util.wbRessIdProp, (long)resourceId));
            contact.ExtendedProperties.Add(new ExtendedProperty(Util.wbLastUpdated, new DateTime(2024, 1, 1).ToString()));
            return contact;
        }

        private void Sql(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(Exchange.ConnectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
