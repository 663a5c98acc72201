using System.IO;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Turns Word's flat OPC text (Range.WordOpenXML, Document.WordOpenXML) into a package stream
    /// that WordprocessingDocument.Open can read.
    /// </summary>
    internal static class OpcHelper
    {
        /// <summary>A new stream, at position 0, holding the package of the flat OPC text.</summary>
        public static Stream GetPackageStreamFromRange(string wordOpenXml)
        {
            var stream = new MemoryStream();
            using (WordprocessingDocument.FromFlatOpcString(wordOpenXml, stream, true))
            {
            }
            stream.Position = 0;
            return stream;
        }

        public static Stream GetPackageStreamFromDoc(Document wordDoc)
        {
            return GetPackageStreamFromRange(wordDoc.WordOpenXML);
        }
    }
}
