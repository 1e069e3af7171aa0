// Stand-in for the capture host's scripting types that it hands to its export step; the host is
// not on these machines. Only the members that Export.cs calls, written from those calls, and
// plain classes with which the example and the tests build a document.
using System;
using System.Collections.Generic;
using System.IO;

namespace ABBYY.FlexiCapture
{
    public enum TExportFieldType
    {
        EFT_Group,
        EFT_Text
    }

    public interface IExportImageSavingOptions
    {
        String Format { get; set; }
        String ColorType { get; set; }
        int Resolution { get; set; }
    }

    public interface IField
    {
        Object Value { get; }
        String Text { get; }
        String Name { get; }
        String FullName { get; }
        TExportFieldType Type { get; }
        IFields Children { get; }
        IFields Items { get; }
    }

    public interface IFields : IEnumerable<IField>
    {
    }

    public interface IPage
    {
        String ImageSource { get; }
    }

    public interface IPages
    {
        int Count { get; }
        IPage this[int index] { get; }
    }

    public interface IProcessingAction
    {
        bool Succeeded { get; set; }
        String ErrorMessage { get; set; }
    }

    public interface IDocument
    {
        String BatchName { get; }
        IFields Children { get; }
        IPages Pages { get; }
        IProcessingAction Action { get; }
        void SaveAs(String path, IExportImageSavingOptions options);
    }

    public class ExportImageSavingOptions : IExportImageSavingOptions
    {
        public String Format { get; set; }
        public String ColorType { get; set; }
        public int Resolution { get; set; }
    }

    public class Fields : List<IField>, IFields
    {
    }

    /// <summary>
    /// A field with a value, or, with children, a group field; a null text leaves it empty.
    /// </summary>
    public class Field : IField
    {
        public Field(String name, String fullName, String text, TExportFieldType type = TExportFieldType.EFT_Text)
        {
            Name = name;
            FullName = fullName;
            Text = text;
            Value = text;
            Type = type;
        }

        public Object Value { get; }
        public String Text { get; }
        public String Name { get; }
        public String FullName { get; }
        public TExportFieldType Type { get; }
        public IFields Children { get; set; }
        public IFields Items { get; }
    }

    /// <summary>
    /// ImageSource is where the host took the page from (a path, or a mail attachment);
    /// ImageFile is the file that holds the page's image.
    /// </summary>
    public class Page : IPage
    {
        public Page(String imageSource, String imageFile)
        {
            ImageSource = imageSource;
            ImageFile = imageFile;
        }

        public String ImageSource { get; }
        public String ImageFile { get; }
    }

    public class Pages : List<Page>, IPages
    {
        IPage IPages.this[int index]
        {
            get { return this[index]; }
        }
    }

    public class ProcessingAction : IProcessingAction
    {
        public bool Succeeded { get; set; }
        public String ErrorMessage { get; set; }
    }

    public class Document : IDocument
    {
        public String BatchName { get; set; }
        public Fields Children { get; } = new Fields();
        public Pages Pages { get; } = new Pages();
        public IProcessingAction Action { get; } = new ProcessingAction();

        IFields IDocument.Children
        {
            get { return Children; }
        }

        IPages IDocument.Pages
        {
            get { return Pages; }
        }

        /// <summary>
        /// Writes the page image files, one after another, into the file at path; the host's
        /// conversion to the options' format is not rebuilt.
        /// </summary>
        public void SaveAs(String path, IExportImageSavingOptions options)
        {
            using (FileStream output = File.Create(path))
            {
                foreach (Page page in Pages)
                {
                    byte[] image = File.ReadAllBytes(page.ImageFile);
                    output.Write(image, 0, image.Length);
                }
            }
        }
    }
}
