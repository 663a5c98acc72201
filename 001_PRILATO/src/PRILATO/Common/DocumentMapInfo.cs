/*
 * Holds a document's heading tree plus nested maps for external parts, with lookup by mapping id.
 * Since Parent links are not stored in JSON, InitDocumentMap rebuilds them recursively through
 * every nested map, and should run after loading and before any code uses Parent.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common
{
	internal class DocumentMapInfo
	{
		/// <summary>
		/// Both lists start empty, so a new instance can be walked without null checks.
		/// </summary>
		public DocumentMapInfo()
		{
			this.ExtPartDocumentMaps = new List<DocumentMapInfo>();
			this.Headers = new List<DocumentHeader>();
		}

		public string Key { get; set; }

		public List<DocumentHeader> Headers { get; set; }

		public List<DocumentMapInfo> ExtPartDocumentMaps { get; set; }

		/// <summary>
		/// Searches only this map's Headers, not ExtPartDocumentMaps.
		/// </summary>
		public DocumentHeader GetByMappingId(string mappingId)
		{
			return this.GetByMappingId(this.Headers, mappingId);
		}

		/// <summary>
		/// All headers at one level are checked before descending into their children in list
		/// order. For example, if root A has a child with id "x" and root B also has id "x", B is
		/// returned. Null headers give null.
		/// </summary>
		public DocumentHeader GetByMappingId(List<DocumentHeader> headers, string mappingId)
		{
			DocumentHeader result;
			if (headers == null)
			{
				result = null;
			}
			else
			{
				DocumentHeader documentHeader = headers.FirstOrDefault((DocumentHeader h) => h.MappingId == mappingId);
				if (documentHeader != null)
				{
					result = documentHeader;
				}
				else
				{
					foreach (DocumentHeader current in headers)
					{
						documentHeader = this.GetByMappingId(current.SubHeaders, mappingId);
						if (documentHeader != null)
						{
							result = documentHeader;
							return result;
						}
					}
					result = null;
				}
			}
			return result;
		}

		public void InitDocumentMap()
		{
			foreach (DocumentHeader current in this.Headers)
			{
				// Top-level headers get a null parent.
				DocumentMapInfo.SetDocHeaderParent(current, null);
			}
			if (this.ExtPartDocumentMaps != null)
			{
				foreach (DocumentMapInfo current2 in this.ExtPartDocumentMaps)
				{
					current2.InitDocumentMap();
				}
			}
		}

		private static void SetDocHeaderParent(DocumentHeader header, DocumentHeader parent)
		{
			header.Parent = parent;
			if (header.SubHeaders != null)
			{
				foreach (DocumentHeader current in header.SubHeaders)
				{
					DocumentMapInfo.SetDocHeaderParent(current, header);
				}
			}
		}
	}
}
