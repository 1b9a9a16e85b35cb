/*
 * Mirrors resource contact rows from a SQL database into a mailbox's Contacts folder over EWS.
 * Sync builds the service for one Ress and, when no sync key is stored, deletes every tagged
 * contact first. It then uses ContactExist to fill a contact cache, deletes contacts whose
 * resource id is stale or duplicated, updates outdated ones and queues missing ones for batched
 * creation at the end. The per-RessID dictionaries persist across calls, while ress, service and
 * updatedItem are per-call static state set by Sync, so Sync must run before any helper and calls
 * must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ContactsSync.Helper;
using Independentsoft.Exchange;
using Exception = System.Exception;
using Microsoft.Data.SqlClient;

namespace ContactsSync.Provider
{
    public static class Exchange
    {
        /// <summary>
        /// Per RessID, numbered batches (keys 1, 2, 3…) of new contacts waiting for CreateItem;
        /// AddContact fills them and Sync creates and then clears them.
        /// </summary>
        private static Dictionary<int, Dictionary<int, ItemCollection>> usersContactsToCreate =
            new Dictionary<int, Dictionary<int, ItemCollection>>();

        /// <summary>
        /// Per RessID cache of the Contacts-folder items carrying the resource-id property, filled
        /// by ContactExist and kept in step by the deletes, adds and updates in this class.
        /// </summary>
        private static Dictionary<int, ItemCollection> usersExistingContacts =
            new Dictionary<int, ItemCollection>();

        private static Service service;

        /// <summary>
        /// False makes the next ContactExist do a full paged reload; true makes it apply
        /// incremental SyncItems changes instead.
        /// </summary>
        private static bool alreadyLoadedContacts;

        public static string ConnectionString;

        /// <summary>
        /// Resource whose mailbox is being synced; every helper reads its RessID and ContactSyncKey
        /// from here.
        /// </summary>
        private static Ress ress;

        public static string AdminServerUrl { get; set; }

        /// <summary>
        /// Contacts that SyncItems reports as changed on the server during this Sync; any resource
        /// matching one is force-updated from the database.
        /// </summary>
        private static List<Contact> updatedItem;

        public static void Sync(Ress resourceRess)
        {
            System.Diagnostics.Stopwatch all = new System.Diagnostics.Stopwatch();
            all.Start();
            
            ress = resourceRess;
            var nc = new NetworkCredential(ress.CalendarImportUser,
                Util.DecryptString(ress.CalendarImportPassword, "DecryptionKeyPlaceholder"));
            string adminServerUrl = string.IsNullOrEmpty(ress.CalenderSyncServerURL) ? AdminServerUrl : ress.CalenderSyncServerURL;
            if (string.IsNullOrEmpty(adminServerUrl))
            {
                adminServerUrl = "https://outlook.office365.com/EWS/Exchange.asmx";
            }

            if (!adminServerUrl.StartsWith("http"))
            {
                adminServerUrl = "https://" + adminServerUrl;
            }

            if (!adminServerUrl.EndsWith("EWS/Exchange.asmx"))
            {
                adminServerUrl = new Uri(new Uri(adminServerUrl), "EWS/Exchange.asmx").AbsoluteUri;
            }
            service = new Service(adminServerUrl, nc);

            // Gives up without touching the cache or the database when the service reports no URL.
            if (string.IsNullOrEmpty(service.Url))
            {
                return;
            }

            service.RequestServerVersion = RequestServerVersion.Exchange2013_SP1;

            // Reset per call so updates seen in an earlier Sync are not replayed.
            updatedItem = new List<Contact>();

            // Both per-RessID entries must exist before any helper indexes them by RessID, or the
            // indexers throw KeyNotFoundException.
            if (!usersExistingContacts.ContainsKey(ress.RessID))
            {
                usersExistingContacts.Add(ress.RessID, new ItemCollection());
            }

            if (!usersContactsToCreate.ContainsKey(ress.RessID))
            {
                usersContactsToCreate.Add(ress.RessID, new Dictionary<int, ItemCollection>());
            }

            using (DataClassesDataContext dc = new DataClassesDataContext(new SqlConnection(ConnectionString)))
            {
                // With no stored sync key, the code forces a full load, deletes every tagged
                // contact found and empties the cache, so every enabled resource is re-created
                // further down.
                if (string.IsNullOrEmpty(ress.ContactSyncKey))
                {
                    
                    
                    System.Diagnostics.Stopwatch sw1 = new System.Diagnostics.Stopwatch();
                    sw1.Start();
                    alreadyLoadedContacts = false;
                    ContactExist();
                    if (usersExistingContacts[ress.RessID].Count > 0)
                    {
                        var ids = new ItemIdCollection();
                        foreach (ItemId itemId in usersExistingContacts[ress.RessID].Cast<Contact>().Select(x => x.ItemId))
                        {
                            ids.Add(itemId);
                        }

                        service.DeleteItem(ids);
                        usersExistingContacts[ress.RessID].Clear();
                    }

                    sw1.Stop();
                    Console.WriteLine(sw1.Elapsed +" - Remove all");
                }

                // An empty cache (after the wipe, or on the first Sync for this RessID in the
                // process) makes the next ContactExist reload fully; a filled one makes it use
                // SyncItems from ress.ContactSyncKey.
                alreadyLoadedContacts = usersExistingContacts[ress.RessID].Count != 0;

                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                // ResourceIds the database lists for this RessID, which is passed as both
                // arguments; contacts for any other id are stale.
                var userResourceContactList = dc.GetUserResourceContactList(ress.RessID, ress.RessID).Select(x => x.ResourceId).ToList();
                sw.Stop();
                Console.WriteLine(sw.Elapsed +" - Get DB data");
                ContactExist();

                System.Diagnostics.Stopwatch sw2 = new System.Diagnostics.Stopwatch();
                sw2.Start();
                var tmpItemIdContainer = new ItemIdCollection();
                var def = new List<Contact>();
                // Collect the cached contacts whose resource id is no longer in the database list.
                foreach (Contact c in usersExistingContacts[ress.RessID])
                {
                    if (!userResourceContactList.Contains(c.GetRessId()))
                    {
                        def.Add(c);
                    }
                }

                // Deletes in chunks of 1000 ids per DeleteItem call, so 2500 stale contacts need
                // calls of 1000, 1000 and 500.
                while (def.Any())
                {                    
                    // Take is lazy, but ToList and Count both run before RemoveRange, so the same
                    // leading items are sent and then removed from def.
                    var part = def.Take(1000);
                    part.ToList().ForEach(t=> tmpItemIdContainer.Add(t.ItemId));
                    def.RemoveRange(0, part.Count());
                    if (tmpItemIdContainer.Count > 0)
                    {
                        service.DeleteItem(tmpItemIdContainer);
                    }

                    tmpItemIdContainer.Clear();
                }




                
                
                // Finds duplicates among the first 1000 cached contacts, where a duplicate is an
                // id that occurs more than once in the whole cache. Every copy is selected before
                // removal, so both contacts for a repeated id are removed and deleted. That
                // resource is then seen as missing and re-added below. The loop repeats until no
                // duplicates remain in the first 1000.
                while (usersExistingContacts[ress.RessID].Cast<Contact>().Take(1000).Where(x =>
                           Enumerable.Count(usersExistingContacts[ress.RessID].Cast<Contact>(),
                               y => y.GetRessId() == x.GetRessId()) > 1).ToList().Count > 0)
                {
                    var ids = new ItemIdCollection();
                    usersExistingContacts[ress.RessID].Cast<Contact>().Take(1000).Where(x =>
                            Enumerable.Count<Contact>(usersExistingContacts[ress.RessID].Cast<Contact>(),
                                y => y.GetRessId() == x.GetRessId()) > 1).ToList()
                        .ForEach(x =>
                        {
                            usersExistingContacts[ress.RessID].Remove(x);
                            ids.Add(x.ItemId);
                        });
                    // The cache has already dropped these contacts, so a failed delete is ignored
                    // and the loop still moves on.
                    try
                    {
                        service.DeleteItem(ids);
                    }
                    catch (Exception e)
                    {
                    }
                }
                sw2.Stop();
                Console.WriteLine(sw2.Elapsed +" - Clean up & duplicate");
                
                
                // The same sw stopwatch is restarted, so this printed time covers both database
                // reads together.
                sw.Start();
                var enabledContacts = new List<CalenderSyncResourceContactList>();
                // Loads the whole table and keeps only rows whose ResourceId is in this user's
                // list.
                foreach (var i in dc.CalenderSyncResourceContactLists.ToList())
                {
                    if (userResourceContactList.Contains(i.ResourceId))
                    {
                        enabledContacts.Add(i);
                    }
                }
                sw.Stop();
                Console.WriteLine(sw.Elapsed +" - Get DB data");

                System.Diagnostics.Stopwatch sw3 = new System.Diagnostics.Stopwatch();
                sw3.Start();
                foreach (var resource in enabledContacts)
                {
                   
                    Contact cnt =
                        usersExistingContacts[ress.RessID].Cast<Contact>()
                            .FirstOrDefault(x => x.GetRessId() == resource.ResourceId);
                    if (cnt != null)
                    {
                        // Calls UpdateContact when the database timestamp is newer than the item's
                        // LastModifiedTime. UpdateContact still skips the call when the stored
                        // last-updated text equals the database value. A null ResourceLastUpdated
                        // makes the lifted comparison false.
                        if (resource.ResourceLastUpdated >
                            ((Item)cnt).LastModifiedTime)
                        {
                            UpdateContact(resource, false);
                        }

                        // Server-side edits seen by SyncItems are overwritten from the database
                        // regardless of timestamps, so one resource can be updated twice in a
                        // pass.
                        if (updatedItem.Any(x => x.GetRessId() == resource.ResourceId))
                        {
                            UpdateContact(resource, true);
                        }
                    }
                    else
                    {
                        
                        // No cached contact: AddContact only queues it, so creation happens after
                        // the loop.
                        AddContact(resource);
                    }
                }

                // The incremental pass here records server changes and advances
                // ress.ContactSyncKey before the queued contacts are created.
                ContactExist();
                

                // Each batch is created in one call. If that call fails, its contacts are retried
                // one at a time, and a failing contact is logged by company and display name and
                // then skipped.
                if (usersContactsToCreate[ress.RessID].Count>0)
                {
                    foreach (var c in usersContactsToCreate[ress.RessID])
                    {
                        try
                        {
                            service.CreateItem(c.Value);
                        }
                        catch (Exception e1)
                        {
                            foreach (Contact contact in c.Value)
                            {
                                try
                                {
                                    service.CreateItem(contact);
                                }
                                catch (Exception e2)
                                {
                                    Console.WriteLine(contact.CompanyName);
                                    Console.WriteLine(contact.DisplayName);
                                    Console.WriteLine(e2.ToString());
                                }
                            }
                        }
                    }
                
                    // Queued contacts in the cache are local objects without ItemIds, so a full
                    // reload replaces them with server copies. The second call, now running as an
                    // incremental pass, stores a sync key that already includes the creations.
                    usersContactsToCreate[ress.RessID].Clear();
                    alreadyLoadedContacts = false;
                    ContactExist();
                    ContactExist();
                }
                
                sw3.Stop();
                Console.WriteLine(sw3.Elapsed + " - Add contacts");
                
            }

            all.Stop();
            Console.WriteLine(all.Elapsed);
        }


        /// <summary>
        /// Returns whether the cache holds a contact for resource. A null resource always yields
        /// false and is used only for the side effect of loading or refreshing the cache.
        /// </summary>
        private static bool ContactExist(CalenderSyncResourceContactList resource = null)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                // Restricts the search to items that carry the resource-id extended property, so
                // untagged contacts in the folder are never seen or deleted.
                Exists restriction =
                    new Exists(Util.wbRessIdProp);

                // Requested properties include both custom tags, which GetRessId and the
                // last-updated comparison in UpdateContact depend on.
                PropertyPathCollection propertyCollection =
                    new PropertyPathCollection();
                propertyCollection.Add(ItemPropertyPath.CreatedTime);
                propertyCollection.Add(ItemPropertyPath.LastModifiedTime);
                propertyCollection.Add(ItemPropertyPath.LastModifierName);
                propertyCollection.Add(Util.wbRessIdProp);
                propertyCollection.Add(Util.wbLastUpdated);
                if (!alreadyLoadedContacts)
                {
                    usersExistingContacts[ress.RessID].Clear();
                    alreadyLoadedContacts = true;
                    
                    var totalFound = 0;
                    while (true)
                    {
                        // Reads pages of 100 items, taking each next offset from the server's
                        // IndexedPagingOffset and stopping when it reaches TotalItemsInView. With
                        // 250 items the offsets are 0, 100 and 200, and then 250 is at least 250,
                        // so the loop ends. Items that are not Contacts are skipped.
                        IndexedPageView pageView = new IndexedPageView(totalFound, IndexBasePoint.Beginning, 100);
                        FindItemResponse findItemResponse =
                            service.FindItem(StandardFolder.Contacts, propertyCollection, restriction, pageView);

                        for (int i = 0; i < findItemResponse.Items.Count; i++)
                        {
                            if (findItemResponse.Items[i] is Contact)
                            {
                                Contact contact = (Contact)findItemResponse.Items[i];
                                usersExistingContacts[ress.RessID].Add(contact);

                            }
                        }

                        if (findItemResponse.IndexedPagingOffset >=
                            findItemResponse.TotalItemsInView)
                        {
                            break;
                        }

                        totalFound = findItemResponse.IndexedPagingOffset;
                    }
                }
                else
                {
                    // Incremental changes are applied only when there is no resource argument. A
                    // lookup for a resource just searches the current cache.
                    if (resource == null)
                    {
                        string MAPISyncState = ress.ContactSyncKey;


                        SyncItemsResponse response =
                            service.SyncItems(StandardFolder.Contacts, propertyCollection, MAPISyncState);


                        // Removes server-deleted items by comparing ItemId.Id. Cached contacts
                        // without an ItemId, such as queued new ones, are never matched.
                        foreach (ItemId deletedItem in response.DeletedItems)
                        {


                            Contact c = usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x =>
                                ((Item)x).ItemId!=null && ((Item) x).ItemId.Id == deletedItem.Id);
                            if (c != null)
                            {
                                usersExistingContacts[ress.RessID].Remove(c);
                            }
                        }



                        // Updated items are not merged into the cache; recording them makes Sync
                        // rewrite the matching resources from the database.
                        foreach (Contact contact in response.UpdatedItems.OfType<Contact>())
                        {
                            updatedItem.Add(contact);
                        }

                        // The new state is stored on ress, so the next incremental call continues
                        // from this point.
                        ress.ContactSyncKey = response.State;


                    }
                }


                return resource != null && usersExistingContacts[ress.RessID].Cast<Contact>()
                    .Any(x => x.GetRessId() == resource.ResourceId);

            }
            finally
            {
                // Runs in finally, so the timing is printed even when the EWS call throws.
                sw.Stop();
                Console.WriteLine(sw.Elapsed + " - Contact exists");
            }
        }

        /// <summary>
        /// Builds a Contact from the database row, adds it to the cache at once so later lookups in
        /// the same pass see it, and appends it to the creation queue. Nothing is sent to the
        /// server here.
        /// </summary>
        private static void AddContact(CalenderSyncResourceContactList resource)
        {
            
            if (ContactExist(resource))
            {
                return;
            }

            try
            {
                // Tags the contact with the resource id as a long, the last-updated text that
                // UpdateContact compares, and the resource type id.
                ExtendedProperty prop =
                    new ExtendedProperty(
                        Util.wbRessIdProp,
                        (long)resource.ResourceId);
                ExtendedProperty prop1 =
                    new ExtendedProperty(
                        Util.wbLastUpdated,
                        resource.ResourceLastUpdated.GetValueOrDefault().ToString());

                ExtendedProperty prop2 =
                    new ExtendedProperty(
                        new PropertyName("wbResourceTypeId", StandardPropertySet.PublicStrings,MapiPropertyType.Long),
                        (long)resource.ResourceTypeId);


                Contact contact = new Contact();
                contact.DisplayName = resource.ResourceName;
                contact.GivenName = resource.ResourceName;
                contact.JobTitle = resource.PostTitle;
                contact.FileAsMapping = FileAsMapping.GivenNameOnly;
                contact.CompanyName = resource.CompanyName;

                contact.Email1Address = resource.Email;
                contact.Email1DisplayName = contact.GivenName;
                contact.Email1Type = "SMTP";

                contact.HomePhone = resource.Telephone1;
                contact.HomePhone2 = resource.Telephone2;
                contact.MobilePhone = resource.MobilePhone;
                contact.BusinessPhone = resource.CompanyTelephone;
                contact.BusinessAddressStreet = resource.CompanyAddressLine1;
                contact.BusinessAddressPostalCode = resource.CompanyPostCode;
                contact.BusinessAddressCountry = resource.CompanyCountry;

                contact.BusinessHomePage = resource.WebAddress;

                contact.ExtendedProperties.Add(prop);
                contact.ExtendedProperties.Add(prop1);
                contact.ExtendedProperties.Add(prop2);

                usersExistingContacts[ress.RessID].Add(contact);
                // Batches are keyed 1..n, and a new batch starts once the last one holds 300
                // contacts: 650 contacts give batches of 300, 300 and 50. Count+1 stays
                // consecutive because batches are only emptied by Clear.
                if (usersContactsToCreate[ress.RessID].Count == 0)
                {
                    ItemCollection newItemCollection = new ItemCollection();
                    newItemCollection.Add(contact);
                    usersContactsToCreate[ress.RessID].Add(1,newItemCollection);
                }
                else
                {
                    var last = usersContactsToCreate[ress.RessID].Last();
                    if (last.Value.Count >= 300)
                    {
                        ItemCollection newItemCollection = new ItemCollection();
                        newItemCollection.Add(contact);
                        usersContactsToCreate[ress.RessID].Add(usersContactsToCreate[ress.RessID].Count+1,newItemCollection);
                    }
                    else
                    {
                        last.Value.Add(contact);
                    }
                }
                
                
                Console.WriteLine("Added: " + resource.ResourceName);
            }
            catch (ServiceRequestException ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                Console.WriteLine("Error: " + ex.XmlMessage);
            }
            catch (WebException e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Skips resources with no cached contact or with one that has no ItemId yet, meaning it is
        /// queued but not created. Unless forceUpdate is set, it also returns early when the stored
        /// last-updated text equals the database value.
        /// </summary>
        private static void UpdateContact(CalenderSyncResourceContactList resource, bool forceUpdate)
        {
            Contact cnt =
                usersExistingContacts[ress.RessID].Cast<Contact>().FirstOrDefault(x => x.GetRessId() == resource.ResourceId);
            if (cnt != null && cnt.ItemId != null)
            {
                if ((string)cnt.ExtendedProperties[Util.wbLastUpdated].Value ==
                    resource.ResourceLastUpdated.GetValueOrDefault().ToString() && !forceUpdate)
                {
                    return;
                }
                
                try
                {
                    // Every field is sent, and an empty database value is sent as null rather than
                    // as an empty string.
                    PropertyCollection pc = new PropertyCollection();

                    var prop1 = new Property(ItemPropertyPath.DisplayName,
                        string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    var prop2 = new Property(ContactPropertyPath.GivenName,
                        string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                    var prop3 = new Property(ContactPropertyPath.JobTitle,
                        string.IsNullOrEmpty(resource.PostTitle) ? null : resource.PostTitle);
                    var prop4 = new Property(ContactPropertyPath.CompanyName,
                        string.IsNullOrEmpty(resource.CompanyName) ? null : resource.CompanyName);

                    var prop5 = new Property(ContactPropertyPath.Email1Address,
                        string.IsNullOrEmpty(resource.Email) ? null : resource.Email);
                    var prop6 = new Property(ContactPropertyPath.Email1DisplayName,
                        string.IsNullOrEmpty(resource.ResourceName) ? null : resource.ResourceName);
                        
                    var prop7 = new Property(ContactPropertyPath.HomePhone,
                        string.IsNullOrEmpty(resource.Telephone1) ? null : resource.Telephone1);
                    var prop8 = new Property(ContactPropertyPath.HomePhone2,
                        string.IsNullOrEmpty(resource.Telephone2) ? null : resource.Telephone2);
                    var prop9 = new Property(ContactPropertyPath.MobilePhone,
                        string.IsNullOrEmpty(resource.MobilePhone) ? null : resource.MobilePhone);
                    var prop10 = new Property(ContactPropertyPath.BusinessPhone,
                        string.IsNullOrEmpty(resource.CompanyTelephone) ? null : resource.CompanyTelephone);
                    var prop11 = new Property(ContactPropertyPath.BusinessAddressStreet,
                        string.IsNullOrEmpty(resource.CompanyAddressLine1) ? null : resource.CompanyAddressLine1);
                    var prop12 = new Property(ContactPropertyPath.BusinessAddressPostalCode,
                        string.IsNullOrEmpty(resource.CompanyPostCode) ? null : resource.CompanyPostCode);
                    var prop13 = new Property(ContactPropertyPath.BusinessAddressCountry,
                        string.IsNullOrEmpty(resource.CompanyCountry) ? null : resource.CompanyCountry);

                    var prop14 = new Property(ContactPropertyPath.BusinessHomePage,
                        string.IsNullOrEmpty(resource.WebAddress) ? null : resource.WebAddress);

                    var propLastUpdated = new ExtendedProperty(
                        Util.wbLastUpdated,
                        resource.ResourceLastUpdated.GetValueOrDefault().ToString());
                    
                    
                    
                    
                    pc.Add(prop1);
                    pc.Add(prop5);
                    pc.Add(prop2);
                    pc.Add(prop3);
                    
                    
                    pc.Add(prop4);
                    pc.Add(prop6);
                    pc.Add(prop7);
                    
                    pc.Add(prop8);
                    pc.Add(prop9);
                    pc.Add(prop10);
                    pc.Add(prop11);
                    pc.Add(prop12);
                    pc.Add(prop13);
                    
                    pc.Add(prop14);
                    pc.Add(propLastUpdated);
                    
                    

                    
                    
                    // Also writes the new last-updated text into the cached copy's matching
                    // extended property by name, with i tracking its index in the collection.
                    int i = 0;
                    foreach (var itemExtendedProperty in cnt.ExtendedProperties)
                    {
                        if (((PropertyName)((ExtendedProperty) itemExtendedProperty).PropertyPath).Name ==
                            Util.wbLastUpdated.Name)
                        {
                            cnt.ExtendedProperties[i].Value = resource.ResourceLastUpdated.GetValueOrDefault()
                                .ToString();
                        }

                        i++;
                    }
                    // One UpdateItem call sends all the fields, with conflicts auto-resolved.
                    service.UpdateItem(cnt.ItemId, pc, ConflictResolution.AutoResolve);


                    PropertyPathCollection propertyCollection =
                        new PropertyPathCollection();
                    propertyCollection.Add(ItemPropertyPath.CreatedTime);
                    propertyCollection.Add(ItemPropertyPath.LastModifiedTime);
                    propertyCollection.Add(ItemPropertyPath.LastModifierName);
                    propertyCollection.Add(Util.wbRessIdProp);
                    propertyCollection.Add(Util.wbLastUpdated);


                    // Swaps the cached contact for a fresh server copy, so later timestamp and
                    // last-updated comparisons use the values the server now holds.
                    usersExistingContacts[ress.RessID].Remove(cnt);
                    var item = service.GetItem(cnt.ItemId, propertyCollection);
                    usersExistingContacts[ress.RessID].Add(item);
                    
                    
                    Console.WriteLine("Updated: " + resource.ResourceName);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Extension that raises any earlier date to the floor built on the next line:
        /// DateTime.MinValue returns the floor, and later dates return unchanged.
        /// </summary>
        public static DateTime ToMinimumSQLServerDateTime(this DateTime date)
        {
            var dt = new DateTime(1900, 1, 1, 0, 0, 0);
            if (dt > date)
            {
                return dt;
            }
            return date;
        }
    }
}
