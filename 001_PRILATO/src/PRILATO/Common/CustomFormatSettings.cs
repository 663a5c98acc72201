/*
 * Stores per-concept number formatting choices as JSON in the Word document's custom XML under the
 * key "CustomFormatSettings". ReadFromDoc loads that text and deserializes it, and WriteToDoc
 * serializes a settings object and saves it under the same key.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;

namespace PRILATO.Common
{
	class CustomFormatSettings
	{
		public static CustomFormatSettings ReadFromDoc(Document wordDoc)
		{
			CustomFormatSettings result = null;
			// The key must match the one WriteToDoc saves under, or the stored settings are never
			// found.
			string text = PRILATO.Common.WordAddin.CustomXmlHelper.LoadFromDoc(wordDoc, "CustomFormatSettings");
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					result = PRILATO.Common.Utils.JsonHelper.Deserialize<CustomFormatSettings>(text);
				}
				catch (Exception exp)
				{
					// A failed parse is logged and null is returned, so callers see corrupt data
					// the same way as missing data.
					PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(exp);
				}
			}
			return result;
		}

		public static void WriteToDoc(Document wordDoc, CustomFormatSettings setting)
		{
			string customXmlNodeValue = null;
			if (setting != null)
			{
				customXmlNodeValue = PRILATO.Common.Utils.JsonHelper.Serialize(setting);
			}
			PRILATO.Common.WordAddin.CustomXmlHelper.SaveToDoc(wordDoc, "CustomFormatSettings", PRILATO.Common.Utils.JsonHelper.Serialize(setting));
		}

		public List<PRILATO.Common.CustomFormatSettings.CustomFormatItem> Settings { get; set; }

		internal class CustomFormatItem
		{
			/// <summary>
			/// XmlQualifiedName values are written and read through QNameConverter.
			/// </summary>
			[Newtonsoft.Json.JsonConverter(typeof(PRILATO.Common.QNameConverter))]
			public XmlQualifiedName Concept { get; set; }

			/// <summary>
			/// These members are nullable, so values absent from the JSON stay null after
			/// deserialization.
			/// </summary>
			public int? Decimals { get; set; }

			public ItemFormat? Format { get; set; }

			public ItemUnit? Unit { get; set; }
		}
	}
}
