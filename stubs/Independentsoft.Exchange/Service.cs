// Stand-in for Independentsoft.Exchange.Service, the client of a mail server's web services. No
// server can be had here, so the mailbox server runs inside the process: each server URL (loopback
// hosts only; any other host is unreachable, as with no network) keeps one mailbox per user, whose
// password is set by the first request for it. Requests really create, find, update, sync and delete
// the mailbox's items; every change is numbered, and a sync state is the last number seen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Independentsoft.Exchange
{
    public class Service
    {
        private static readonly Dictionary<string, Mailbox> mailboxes = new Dictionary<string, Mailbox>();

        private readonly NetworkCredential credential;

        public Service(string url, NetworkCredential credential)
        {
            Url = url;
            this.credential = credential;
        }

        public string Url { get; set; }

        public RequestServerVersion RequestServerVersion { get; set; }

        public ItemId CreateItem(Item item)
        {
            return CreateItem(new ItemCollection { item }).Single();
        }

        public IList<ItemId> CreateItem(ItemCollection items)
        {
            return Run(box => items.Select(item =>
            {
                var stored = item.Clone();
                stored.ItemId = new ItemId(Guid.NewGuid().ToString("N"));
                stored.CreatedTime = stored.LastModifiedTime = DateTime.Now;
                stored.LastModifierName = credential.UserName;
                stored.createdChange = stored.modifiedChange = ++box.Change;
                box.Items.Add(stored);
                return stored.ItemId;
            }).ToList());
        }

        public FindItemResponse FindItem(StandardFolder folder, PropertyPathCollection propertyPaths, Restriction restriction, IndexedPageView view)
        {
            return Run(box =>
            {
                var found = box.Items.Where(x => restriction == null || restriction.Matches(x)).ToList();
                var response = new FindItemResponse { TotalItemsInView = found.Count };
                foreach (var item in found.Skip(view.Offset).Take(view.MaxEntriesReturned))
                {
                    response.Items.Add(Project(item, propertyPaths));
                }
                response.IndexedPagingOffset = view.Offset + response.Items.Count;
                return response;
            });
        }

        public Item GetItem(ItemId itemId, PropertyPathCollection propertyPaths)
        {
            return Run(box => Project(box.Find(itemId), propertyPaths));
        }

        /// <summary>Changes since the state: items updated (not created) and items deleted after it.</summary>
        public SyncItemsResponse SyncItems(StandardFolder folder, PropertyPathCollection propertyPaths, string state)
        {
            return Run(box =>
            {
                long since = 0;
                if (!string.IsNullOrEmpty(state) && !long.TryParse(state, out since))
                {
                    throw new ServiceRequestException("The synchronization state data is invalid.", "ErrorInvalidSyncStateData");
                }
                var response = new SyncItemsResponse { State = box.Change.ToString() };
                foreach (var item in box.Items.Where(x => x.createdChange <= since && x.modifiedChange > since))
                {
                    response.UpdatedItems.Add(Project(item, propertyPaths));
                }
                foreach (var deleted in box.Deleted.Where(x => x.createdChange <= since && x.modifiedChange > since))
                {
                    response.DeletedItems.Add(deleted.ItemId);
                }
                return response;
            });
        }

        public void UpdateItem(ItemId itemId, PropertyCollection properties, ConflictResolution conflictResolution)
        {
            Run(box =>
            {
                var stored = box.Find(itemId);
                foreach (var property in properties)
                {
                    if (property.PropertyPath is PropertyName name)
                    {
                        stored.ExtendedProperties.RemoveAll(x => (x.PropertyPath as PropertyName)?.Name == name.Name);
                        stored.ExtendedProperties.Add(new ExtendedProperty(name, property.Value));
                    }
                    else
                    {
                        stored.GetType().GetProperty(property.PropertyPath.Member).SetValue(stored, property.Value);
                    }
                }
                stored.LastModifiedTime = DateTime.Now;
                stored.LastModifierName = credential.UserName;
                stored.modifiedChange = ++box.Change;
                return stored;
            });
        }

        public void DeleteItem(ItemIdCollection itemIds)
        {
            Run(box =>
            {
                foreach (var itemId in itemIds)
                {
                    var stored = box.Find(itemId);
                    box.Items.Remove(stored);
                    stored.modifiedChange = ++box.Change;
                    box.Deleted.Add(stored);
                }
                return itemIds;
            });
        }

        /// <summary>A copy of the stored item holding its id and the asked properties only.</summary>
        private static Item Project(Item stored, PropertyPathCollection propertyPaths)
        {
            var copy = (Item)Activator.CreateInstance(stored.GetType());
            copy.ItemId = stored.ItemId;
            foreach (var path in propertyPaths)
            {
                if (path is PropertyName name)
                {
                    if (stored.ExtendedProperties[name] != null)
                    {
                        copy.ExtendedProperties.Add(new ExtendedProperty(name, stored.ExtendedProperties[name].Value));
                    }
                }
                else
                {
                    var member = stored.GetType().GetProperty(path.Member);
                    member.SetValue(copy, member.GetValue(stored));
                }
            }
            return copy;
        }

        /// <summary>Runs a request on the user's mailbox at this URL.</summary>
        private T Run<T>(Func<Mailbox, T> request)
        {
            var url = new Uri(Url);
            if (!url.IsLoopback)
            {
                throw new WebException("The remote name could not be resolved: '" + url.Host + "'", WebExceptionStatus.NameResolutionFailure);
            }
            if (credential == null || string.IsNullOrEmpty(credential.UserName))
            {
                throw new ServiceRequestException("The request failed with HTTP status 401: Unauthorized.", null);
            }
            Mailbox box;
            lock (mailboxes)
            {
                string key = url.GetLeftPart(UriPartial.Authority) + "/" + credential.UserName.ToLowerInvariant();
                if (!mailboxes.TryGetValue(key, out box))
                {
                    mailboxes.Add(key, box = new Mailbox { Password = credential.Password });
                }
            }
            if (box.Password != credential.Password)
            {
                throw new ServiceRequestException("The request failed with HTTP status 401: Unauthorized.", null);
            }
            lock (box)
            {
                return request(box);
            }
        }

        private class Mailbox
        {
            public string Password;
            public long Change;
            public readonly List<Item> Items = new List<Item>();
            public readonly List<Item> Deleted = new List<Item>();

            public Item Find(ItemId itemId)
            {
                var item = Items.FirstOrDefault(x => x.ItemId.Id == itemId?.Id);
                if (item == null)
                {
                    throw new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");
                }
                return item;
            }
        }
    }
}
