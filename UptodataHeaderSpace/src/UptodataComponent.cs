using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace UptodataHeaderSpace
{
    /// <summary>
    /// A software component: one package (GUID.cab) and the files it installs.
    /// </summary>
    public class UptodataComponent
    {
        public string GUID { get; set; }

        /// <summary>
        /// Raised by the publisher each time the package changes; a local component with another revision is out of date.
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// Package size in kilobytes.
        /// </summary>
        public ulong CompressedSize { get; set; }

        /// <summary>
        /// Installed size in kilobytes.
        /// </summary>
        public ulong UncompressedSize { get; set; }

        public bool IsSilentInstall { get; set; }

        /// <summary>
        /// The component is the updater client itself.
        /// </summary>
        public bool UptodataClient { get; set; }

        /// <summary>
        /// The component is withdrawn: clients delete its files.
        /// </summary>
        public bool IsRemove { get; set; }

        /// <summary>
        /// Publisher's side: the component is selected for upload.
        /// </summary>
        public bool IsChecked { get; set; } = true;

        /// <summary>
        /// Publisher's side: the component was edited since the last upload.
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// Publisher's side: the package was rebuilt since the last upload.
        /// </summary>
        public bool FileHasChanged { get; set; }

        /// <summary>
        /// The software the component applies to; empty for all.
        /// </summary>
        public List<SoftwareDescription> Software = new List<SoftwareDescription>();

        public FileItem FileItems { get; set; } = new FileItem();

        public bool AppliesToVersion(SoftwareDescription SoftwareID)
        {
            if (Software.Count == 0)
                return true;
            return Software.Exists(s => s.Name == SoftwareID.Name && (string.IsNullOrEmpty(s.Version) || s.Version == SoftwareID.Version));
        }

        internal XElement ToXml()
        {
            XElement Element = new XElement("Component",
                new XAttribute("GUID", GUID),
                new XAttribute("Revision", Revision),
                new XAttribute("CompressedSize", CompressedSize),
                new XAttribute("UncompressedSize", UncompressedSize),
                new XAttribute("IsSilentInstall", IsSilentInstall),
                new XAttribute("UptodataClient", UptodataClient),
                new XAttribute("IsRemove", IsRemove));
            foreach (SoftwareDescription Item in Software)
                Element.Add(new XElement("Software", new XAttribute("Name", Item.Name ?? ""), new XAttribute("Version", Item.Version ?? "")));
            Element.Add(FileItems.ToXml());
            return Element;
        }

        internal static UptodataComponent FromXml(XElement Element)
        {
            UptodataComponent Component = new UptodataComponent()
            {
                GUID = (string)Element.Attribute("GUID"),
                Revision = (int?)Element.Attribute("Revision") ?? 0,
                CompressedSize = (ulong?)Element.Attribute("CompressedSize") ?? 0,
                UncompressedSize = (ulong?)Element.Attribute("UncompressedSize") ?? 0,
                IsSilentInstall = (bool?)Element.Attribute("IsSilentInstall") ?? false,
                UptodataClient = (bool?)Element.Attribute("UptodataClient") ?? false,
                IsRemove = (bool?)Element.Attribute("IsRemove") ?? false
            };
            foreach (XElement Item in Element.Elements("Software"))
                Component.Software.Add(new SoftwareDescription((string)Item.Attribute("Name"), (string)Item.Attribute("Version")));
            XElement Files = Element.Element("Folder");
            if (Files != null)
                Component.FileItems = FileItem.FromXml(Files);
            return Component;
        }
    }

    /// <summary>
    /// A set of components, keyed by GUID.
    /// </summary>
    public class UptodataComponentContainer : IEnumerable<UptodataComponent>
    {
        List<UptodataComponent> Components = new List<UptodataComponent>();

        public int Count
        {
            get { return Components.Count; }
        }

        /// <summary>
        /// The updater client component of the set, or null.
        /// </summary>
        public UptodataComponent Client
        {
            get { return Components.Find(c => c.UptodataClient); }
        }

        /// <summary>
        /// True when the set holds the updater client: it is updated alone, first.
        /// </summary>
        public bool ClientAlone
        {
            get { return Client != null; }
        }

        /// <summary>
        /// True when installing the set replaces the running updater: it shuts down and restarts.
        /// </summary>
        public bool ShutDown
        {
            get { return ClientAlone; }
        }

        /// <summary>
        /// GUIDs of the withdrawn components of the set.
        /// </summary>
        public List<string> RemoveComponents
        {
            get { return Components.FindAll(c => c.IsRemove).ConvertAll(c => c.GUID); }
        }

        public ulong CompressedSize
        {
            get
            {
                ulong Size = 0;
                foreach (UptodataComponent Item in Components)
                    Size += Item.CompressedSize;
                return Size;
            }
        }

        public ulong UncompressedSize
        {
            get
            {
                ulong Size = 0;
                foreach (UptodataComponent Item in Components)
                    Size += Item.UncompressedSize;
                return Size;
            }
        }

        public UptodataComponent this[string GUID]
        {
            get { return Components.Find(c => c.GUID == GUID); }
        }

        /// <summary>
        /// Adds a component, replacing one with the same GUID.
        /// </summary>
        public void Add(UptodataComponent Component)
        {
            Remove(Component.GUID);
            Components.Add(Component);
        }

        public void Remove(string GUID)
        {
            Components.RemoveAll(c => c.GUID == GUID);
        }

        public bool Contains(string GUID)
        {
            return this[GUID] != null;
        }

        public IEnumerator<UptodataComponent> GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
