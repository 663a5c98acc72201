using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Converts between Word's Flat OPC XML (Range.WordOpenXML, Range.InsertXML) and an OPC package
    /// the Open XML SDK can open.
    /// </summary>
    public static class OpcHelper
    {
        /// <summary>
        /// Pkg is the namespace of Word's Flat OPC; Rel is that of relationship parts.
        /// </summary>
        private static readonly XNamespace Pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
        private static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>The range's content as a package, in a MemoryStream at position 0.</summary>
        public static MemoryStream GetPackageStreamFromRange(Range range)
        {
            return GetPackageStreamFromRange(range.WordOpenXML);
        }

        /// <summary>The whole document as a package, in a MemoryStream at position 0.</summary>
        public static MemoryStream GetPackageStreamFromDoc(Document wordDoc)
        {
            return GetPackageStreamFromRange(wordDoc.WordOpenXML);
        }

        /// <summary>Builds the package that a Flat OPC document describes.</summary>
        public static MemoryStream GetPackageStreamFromRange(string flatOpcXml)
        {
            var root = XDocument.Parse(flatOpcXml).Root;
            // Listed once because the parts are walked twice.
            var parts = root.Elements(Pkg + "part").ToList();
            var stream = new MemoryStream();
            // The package must be disposed before the stream is rewound, since disposing writes
            // the zip directory.
            using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
            {
                // Package rejects .rels names as ordinary parts, and relationships need their
                // source part to exist, so they are handled in a second pass.
                foreach (var part in parts.Where(p => !IsRelationshipPart((string)p.Attribute(Pkg + "name"))))
                {
                    var packagePart = package.CreatePart(
                        new Uri((string)part.Attribute(Pkg + "name"), UriKind.Relative),
                        (string)part.Attribute(Pkg + "contentType"), CompressionOption.Normal);
                    using (var partStream = packagePart.GetStream(FileMode.Create))
                    {
                        var xmlData = part.Element(Pkg + "xmlData");
                        if (xmlData != null)
                        {
                            // Only the first child of xmlData is kept, as the part's root element.
                            new XDocument(xmlData.Elements().First()).Save(partStream);
                        }
                        else
                        {
                            // A part with neither xmlData nor binaryData becomes an empty part.
                            var bytes = Convert.FromBase64String((string)part.Element(Pkg + "binaryData") ?? "");
                            partStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                // Relationships are added through the package API, which writes the .rels parts.
                foreach (var part in parts.Where(p => IsRelationshipPart((string)p.Attribute(Pkg + "name"))))
                {
                    string source = SourceOfRelationshipPart((string)part.Attribute(Pkg + "name"));
                    var relationships = part.Element(Pkg + "xmlData")?.Element(Rel + "Relationships");
                    if (relationships == null)
                    {
                        continue;
                    }
                    foreach (var relationship in relationships.Elements(Rel + "Relationship"))
                    {
                        // Any TargetMode but "External", including none, is Internal.
                        var mode = (string)relationship.Attribute("TargetMode") == "External" ? TargetMode.External : TargetMode.Internal;
                        // External targets are absolute URLs and internal ones are relative paths.
                        var target = new Uri((string)relationship.Attribute("Target"), UriKind.RelativeOrAbsolute);
                        string type = (string)relationship.Attribute("Type");
                        // The Id is kept so that r:id references inside the parts still resolve.
                        string id = (string)relationship.Attribute("Id");
                        if (source == "/")
                        {
                            package.CreateRelationship(target, mode, type, id);
                        }
                        else
                        {
                            var sourceUri = new Uri(source, UriKind.Relative);
                            // Relationships whose source part is not in the document are dropped.
                            if (package.PartExists(sourceUri))
                            {
                                package.GetPart(sourceUri).CreateRelationship(target, mode, type, id);
                            }
                        }
                    }
                }
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>The package as a Flat OPC document, for Range.InsertXML.</summary>
        public static XDocument OpcToFlatOpc(OpenXmlPackage package)
        {
            return package.ToFlatOpcDocument();
        }

        private static bool IsRelationshipPart(string name)
        {
            return name != null && name.EndsWith(".rels", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>"/_rels/.rels" belongs to the package ("/"), "/word/_rels/document.xml.rels" to "/word/document.xml".</summary>
        private static string SourceOfRelationshipPart(string name)
        {
            // For "/word/_rels/document.xml.rels", folder is "/word" and file is "document.xml". A
            // name without "/_rels/" makes the Substring throw.
            string folder = name.Substring(0, name.LastIndexOf("/_rels/", StringComparison.Ordinal));
            string file = name.Substring(name.LastIndexOf('/') + 1);
            file = file.Substring(0, file.Length - ".rels".Length);
            return file.Length == 0 ? "/" : folder + "/" + file;
        }
    }
}
