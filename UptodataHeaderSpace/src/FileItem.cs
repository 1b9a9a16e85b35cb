using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace UptodataHeaderSpace
{
    /// <summary>
    /// A file or folder of a component: a node of the component's file tree.
    /// </summary>
    public class FileItem : IEnumerable<FileItem>
    {
        /// <summary>
        /// File or folder name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Local source path on the publisher's side.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Root destination name (see UptodataHeader.Destinations).
        /// </summary>
        public string RootDestination { get; set; }

        /// <summary>
        /// Path below the root destination.
        /// </summary>
        public string RelativePath { get; set; }

        public bool IsFile { get; set; }

        public List<FileItem> Items = new List<FileItem>();

        public void Add(FileItem Item)
        {
            Items.Add(Item);
        }

        public IEnumerator<FileItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal XElement ToXml()
        {
            XElement Element = new XElement(IsFile ? "File" : "Folder",
                new XAttribute("Name", Name ?? ""),
                new XAttribute("Root", RootDestination ?? ""),
                new XAttribute("Path", RelativePath ?? ""),
                new XAttribute("Source", FullName ?? ""));
            foreach (FileItem Item in Items)
                Element.Add(Item.ToXml());
            return Element;
        }

        internal static FileItem FromXml(XElement Element)
        {
            FileItem Item = new FileItem()
            {
                IsFile = Element.Name.LocalName == "File",
                Name = (string)Element.Attribute("Name"),
                RootDestination = (string)Element.Attribute("Root"),
                RelativePath = (string)Element.Attribute("Path"),
                FullName = (string)Element.Attribute("Source")
            };
            foreach (XElement Child in Element.Elements())
                Item.Add(FromXml(Child));
            return Item;
        }
    }
}
