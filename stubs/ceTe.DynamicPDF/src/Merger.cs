// Stand-in for the third-party ceTe DynamicPDF library: reading existing PDF files (PdfPig reads
// pages and bookmarks) and merging their pages into a new file (PDFsharp imports the pages).
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Outline;

namespace ceTe.DynamicPDF.Merger
{
    /// <summary>An existing PDF file, read whole when opened. An encrypted file raises PdfSecurityException.</summary>
    public class PdfDocument
    {
        internal readonly byte[] Data;
        public PdfPageList Pages { get; } = new PdfPageList();
        public PdfOutlineList Outlines { get; } = new PdfOutlineList();

        public PdfDocument(string filePath) : this(File.ReadAllBytes(filePath)) { }
        public PdfDocument(Stream stream) : this(ReadAll(stream)) { }

        public PdfDocument(byte[] data)
        {
            Data = data;
            try
            {
                using (UglyToad.PdfPig.PdfDocument doc = UglyToad.PdfPig.PdfDocument.Open(data))
                {
                    Pages.Count = doc.NumberOfPages;
                    if (doc.TryGetBookmarks(out Bookmarks bookmarks))
                    {
                        foreach (BookmarkNode node in bookmarks.Roots) Outlines.Add(new PdfOutline(node));
                    }
                }
            }
            catch (PdfDocumentEncryptedException e)
            {
                throw new PdfSecurityException("The document is encrypted and cannot be opened without its password: " + e.Message, e);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class PdfPageList
    {
        public int Count { get; internal set; }
    }

    public class PdfOutlineList : List<PdfOutline> { }

    /// <summary>A bookmark: its title, the 1-based page it leads to (0 when it leads out of the file) and its children.</summary>
    public class PdfOutline
    {
        public string Text { get; }
        public int TargetPageNumber { get; }
        public PdfOutlineList ChildOutlines { get; } = new PdfOutlineList();

        internal PdfOutline(BookmarkNode node)
        {
            Text = node.Title;
            TargetPageNumber = node is DocumentBookmarkNode target ? target.PageNumber : 0;
            foreach (BookmarkNode child in node.Children) ChildOutlines.Add(new PdfOutline(child));
        }
    }

    /// <summary>A new document made of page ranges of existing ones; form fields of those pages can be filled.</summary>
    public class MergeDocument : Document
    {
        private readonly PdfSharp.Pdf.PdfDocument output = new PdfSharp.Pdf.PdfDocument();
        public DocumentForm Form { get; }

        public MergeDocument() { Form = new DocumentForm(output); }

        public MergeDocument(PdfDocument document, int startPage, int pageCount) : this()
        {
            Append(document, startPage, pageCount);
        }

        /// <summary>Appends pageCount pages of document, from the 1-based startPage on.</summary>
        public void Append(PdfDocument document, int startPage, int pageCount)
        {
            PdfSharp.Pdf.PdfDocument source = PdfReader.Open(new MemoryStream(document.Data), PdfDocumentOpenMode.Import);
            for (int i = startPage - 1; i < startPage - 1 + pageCount; i++)
            {
                output.AddPage(source.Pages[i]);
            }
        }

        public override byte[] Draw()
        {
            Form.Apply();
            using (MemoryStream ms = new MemoryStream())
            {
                output.Save(ms, false);
                return ms.ToArray();
            }
        }
    }

    /// <summary>The fields of the merged pages, found by their widget annotations' names.</summary>
    public class DocumentForm
    {
        private readonly PdfSharp.Pdf.PdfDocument output;
        public FormFieldList Fields { get; }
        internal DocumentForm(PdfSharp.Pdf.PdfDocument output) { this.output = output; Fields = new FormFieldList(this); }

        internal IEnumerable<PdfDictionary> FieldDictionaries()
        {
            foreach (PdfSharp.Pdf.PdfPage page in output.Pages)
            {
                PdfArray annots = page.Elements.GetArray("/Annots");
                if (annots == null) continue;
                foreach (PdfItem item in annots.Elements)
                {
                    PdfDictionary widget = (item as PdfReference)?.Value as PdfDictionary ?? item as PdfDictionary;
                    if (widget == null || widget.Elements.GetName("/Subtype") != "/Widget") continue;
                    yield return widget.Elements.ContainsKey("/T") ? widget : widget.Elements.GetDictionary("/Parent") ?? widget;
                }
            }
        }

        /// <summary>Writes the values set into the fields, and lets the viewer draw them anew.</summary>
        internal void Apply()
        {
            if (Fields.Values.Count == 0) return;
            PdfArray fields = new PdfArray(output);
            foreach (PdfDictionary field in FieldDictionaries())
            {
                if (Fields.Values.TryGetValue(field.Elements.GetString("/T"), out string value))
                {
                    field.Elements.SetString("/V", value);
                    field.Elements.Remove("/AP");
                }
                if (field.Reference != null) fields.Elements.Add(field.Reference);
            }
            PdfDictionary acroForm = new PdfDictionary(output);
            acroForm.Elements["/Fields"] = fields;
            acroForm.Elements.SetBoolean("/NeedAppearances", true);
            output.Internals.AddObject(acroForm);
            output.Internals.Catalog.Elements["/AcroForm"] = acroForm.Reference;
        }
    }

    public class FormFieldList
    {
        private readonly DocumentForm form;
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        internal FormFieldList(DocumentForm form) { this.form = form; }

        /// <summary>The field of that name; an unknown name raises KeyNotFoundException.</summary>
        public FormField this[string name]
        {
            get
            {
                foreach (PdfDictionary field in form.FieldDictionaries())
                {
                    if (field.Elements.GetString("/T") == name) return new FormField(this, name);
                }
                throw new KeyNotFoundException("No form field named " + name);
            }
        }
    }

    public class FormField
    {
        private readonly FormFieldList fields;
        private readonly string name;
        internal FormField(FormFieldList fields, string name) { this.fields = fields; this.name = name; }

        public string Value
        {
            set { fields.Values[name] = value; }
        }
    }
}
