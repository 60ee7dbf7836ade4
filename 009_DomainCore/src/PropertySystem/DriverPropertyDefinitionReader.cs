/*
 * Finds every Driver.xml below a folder and parses each into a driver description with nested
 * equipment descriptions, passing one shared enum dictionary to every converter. Results are lazy:
 * nothing is read until enumerated, and each new enumeration reloads the files.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Domain.Core.PropertySystem
{
	public class DriverPropertyDefinitionReader : IDriverPropertyDefinitionReader
	{
		public IDictionary<string, EnumDefinition> EnumDefinition { get; } = new Dictionary<string, EnumDefinition>();

		const string DriverFileName = "Driver.xml";

		public IEnumerable<DriverTypeInformation> ReadDefinitions(string dir)
		{
			var fileNames =
				from fileName in GetDriverAndEquipment(dir)
				select fileName;

			// One converter per file; the driver properties, internal name and equipments all come
			// from the same parsed document.
			var driverDefinitionsWithEqp =
				from fileName in fileNames
				let fi = new FileInfo(fileName)
				let doc = LoadFromFile(fi.FullName)
				let converter = new DriverXmlToPropDefConverter(doc, EnumDefinition)
				select new DriverTypeInformation(converter.ConvertDriver())
				{
					InternalName = GetInternalName(doc),
					Equipments = GetEquipments(doc, converter)
				};

			return driverDefinitionsWithEqp;
		}

		static IEnumerable<string> GetDriverAndEquipment(string dir)
		{
			IEnumerable<string> files =
				Directory.EnumerateFiles(dir, DriverFileName, SearchOption.AllDirectories);

			foreach (var file in files)
			{
				yield return file;
			}
		}

		static XDocument LoadFromFile(string filePath)
		{
			using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
			// DTDs are parsed, but with a null resolver nothing external is fetched, and entity
			// expansion is capped at 10,000,000 characters.
			var settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Parse,
				MaxCharactersFromEntities = 10000000,
				IgnoreWhitespace = true,
				XmlResolver = null
			};
			using var reader = XmlReader.Create(fs, settings);
			return XDocument.Load(reader);
		}

		/// <summary>
		/// Also deferred, so each enumeration of Equipments converts every equipment element again.
		/// </summary>
		static IEnumerable<EquipmentTypeInformation> GetEquipments(XContainer doc, DriverXmlToPropDefConverter converter) =>
			from eqpElement in doc.Descendants("Equipment")
			let properties = converter.ConvertEquipment(eqpElement)
			select new EquipmentTypeInformation(properties)
			{
				EquipmentName = GetInternalName(eqpElement),
			};

		public static string? GetInternalName(XContainer doc)
		{
			// Value of the first Property named InternalName under any PropertyInfo, in document
			// order, or null; a Property without a Name attribute just doesn't match.
			return doc.Descendants("PropertyInfo").Descendants("Property")
				.FirstOrDefault(x => (string)x.Attribute("Name") == "InternalName")?.Value;
		}
	}
}
