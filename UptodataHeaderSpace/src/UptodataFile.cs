using System.IO;
using System.Xml.Linq;

namespace UptodataHeaderSpace
{
    /// <summary>
    /// The metafile: the list of components of a software, stored as XML
    /// (&lt;Uptodata Name="..."&gt;&lt;Component GUID="..." Revision="..."&gt;...&lt;/Component&gt;&lt;/Uptodata&gt;).
    /// </summary>
    public class UptodataFile
    {
        /// <summary>
        /// Internal name of the metafile.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Where the metafile is stored.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// True when the file was read as a metafile and passed the integrity check.
        /// </summary>
        public bool Valid { get; private set; }

        public UptodataComponentContainer ComponentContainer = new UptodataComponentContainer();

        public static UptodataFile Load(string Path)
        {
            XElement Root = XDocument.Load(Path).Root;
            UptodataFile File = new UptodataFile() { Path = Path, Name = (string)Root.Attribute("Name") };
            if (Root.Name.LocalName != "Uptodata")
                return File;
            foreach (XElement Item in Root.Elements("Component"))
                File.ComponentContainer.Add(UptodataComponent.FromXml(Item));
            File.Valid = File.CheckIntegrity() && File.Name != null;
            return File;
        }

        /// <summary>
        /// Creates an empty metafile beside the program.
        /// </summary>
        public static UptodataFile Create(string Name)
        {
            return Create(Name, System.IO.Path.Combine(UptodataHeader.ApplicationFolder, Name));
        }

        /// <summary>
        /// Creates an empty metafile at FullPath.
        /// </summary>
        public static UptodataFile Create(string InternalName, string FullPath)
        {
            UptodataFile File = new UptodataFile() { Name = InternalName, Path = FullPath, Valid = true };
            File.Save();
            return File;
        }

        public void Save()
        {
            XElement Root = new XElement("Uptodata", new XAttribute("Name", Name ?? ""));
            foreach (UptodataComponent Item in ComponentContainer)
                Root.Add(Item.ToXml());
            new XDocument(Root).Save(Path);
        }

        /// <summary>
        /// Every component has a GUID.
        /// </summary>
        public bool CheckIntegrity()
        {
            foreach (UptodataComponent Item in ComponentContainer)
            {
                if (string.IsNullOrEmpty(Item.GUID))
                    return false;
            }
            return true;
        }

        public bool Contains(string GUID)
        {
            return ComponentContainer.Contains(GUID);
        }

        /// <summary>
        /// Compares this (remote) metafile with the local one: returns the components that are new or of another
        /// revision, and the withdrawn ones still installed locally; only those for Software when it is given.
        /// </summary>
        public UptodataComponentContainer GetComponents(UptodataFile Local, SoftwareDescription Software)
        {
            UptodataComponentContainer Result = new UptodataComponentContainer();
            foreach (UptodataComponent Item in ComponentContainer)
            {
                if (Software != null && !Item.AppliesToVersion(Software))
                    continue;
                UptodataComponent LocalItem = Local == null ? null : Local.ComponentContainer[Item.GUID];
                if (Item.IsRemove ? LocalItem != null && IsInstalled(LocalItem) : LocalItem == null || LocalItem.Revision != Item.Revision)
                    Result.Add(Item);
            }
            return Result;
        }

        /// <summary>
        /// True when a file of the component stands in its place.
        /// </summary>
        static bool IsInstalled(UptodataComponent Component)
        {
            foreach (FileItem Item in Component.FileItems)
            {
                string Installed = UptodataHeader.GetCurrentPath(Item.RootDestination, Item.RelativePath);
                if (Installed != null && System.IO.File.Exists(Installed))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Records installed (or withdrawn) components and saves the metafile.
        /// </summary>
        public void Update(UptodataComponentContainer Components)
        {
            foreach (UptodataComponent Item in Components)
                ComponentContainer.Add(Item);
            Save();
        }
    }
}
