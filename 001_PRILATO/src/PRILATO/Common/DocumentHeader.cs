/*
 * A node in a tree of document headings, linked down through SubHeaders and up through Parent.
 */
using System.Collections.Generic;

namespace PRILATO.Common
{
	internal class DocumentHeader
	{
		public string Title { get; set; }

		public string MappingId { get; set; }

		public List<DocumentHeader> SubHeaders { get; set; }

		/// <summary>
		/// Excluded from JSON, so it is null after loading until DocumentMapInfo.InitDocumentMap
		/// sets it again.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public DocumentHeader Parent { get; set; }

		public string BookmarkName { get; set; }
	}
}
