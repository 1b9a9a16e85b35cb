// Example of the contacts sync (020): one Sync of one resource against the stand-ins (the local
// SQLite database behind SqlConnection, the in-process mail server on 127.0.0.1), then the contacts
// in that resource's mailbox are printed.
using System;
using System.IO;
using System.Net;
using ContactsSync.Helper;
using ContactsSync.Provider;
using Independentsoft.Exchange;
using Microsoft.Data.SqlClient;

namespace ContactsSync.Example
{
    class Program
    {
        const string User = "meetingrooms@example.test";
        const string Password = "example-password";

        static void Main()
        {
            string database = Path.Combine(Path.GetTempPath(), "contactssync-example.db");
            File.Delete(database);
            Exchange.ConnectionString = "Data Source=" + database;
            Exchange.AdminServerUrl = "http://127.0.0.1/";

            using (var connection = new SqlConnection(Exchange.ConnectionString))
            {
                connection.Open();
                Execute(connection, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "ContactsSync.sql")));
                AddResource(connection, 1, 1, "Meeting room Fjord", "Melvetia AS", "fjord@example.test", "+47 22 00 00 01", true);
                AddResource(connection, 2, 2, "Projector 3", "Melvetia AS", null, "+47 22 00 00 02", true);
                AddResource(connection, 3, 3, "Service van", "Melvetia Field", "van@example.test", null, false);
            }

            var ress = new Ress
            {
                RessID = 1,
                CalendarImportUser = User,
                CalendarImportPassword = Util.EncryptString(Password, "DecryptionKeyPlaceholder"),
            };
            Exchange.Sync(ress);
            Console.WriteLine("Sync key: " + ress.ContactSyncKey);

            var paths = new PropertyPathCollection { ItemPropertyPath.DisplayName, ContactPropertyPath.CompanyName, ContactPropertyPath.Email1Address, ContactPropertyPath.BusinessPhone, Util.wbRessIdProp };
            var mailbox = new Service("http://127.0.0.1/EWS/Exchange.asmx", new NetworkCredential(User, Password));
            var found = mailbox.FindItem(StandardFolder.Contacts, paths, null, new IndexedPageView(0, IndexBasePoint.Beginning, 100));
            Console.WriteLine("Contacts in the mailbox of " + User + ": " + found.TotalItemsInView);
            foreach (Contact contact in found.Items)
            {
                Console.WriteLine("  [" + contact.GetRessId() + "] " + contact.DisplayName + ", " + contact.CompanyName + ", " + contact.Email1Address + ", " + contact.BusinessPhone);
            }
        }

        static void AddResource(SqlConnection connection, int id, int type, string name, string company, string email, string phone, bool enabled)
        {
            Execute(connection, "INSERT INTO CalenderSyncResourceContactList (ResourceId, ResourceTypeId, ResourceName, CompanyName, Email, CompanyTelephone, ResourceLastUpdated) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                id, type, name, company, email, phone, DateTime.Now.AddDays(-1));
            Execute(connection, "INSERT INTO CalenderSyncUserResourceContact (RessID, UserID, ResourceId, Enabled) VALUES (1, 1, @p0, @p1)", id, enabled);
        }

        static void Execute(SqlConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
