/*
 * Reads font metadata once from an XML file in the fonts folder under the environment's data path,
 * then serves lookups by font code from an in-memory dictionary. The constructor does all the
 * loading, so a missing file makes construction fail, and later calls only read the cached
 * entries. Each Font element's Property children are matched by their ID attribute to build a
 * FontMetadata. File paths are rebuilt from the same fonts folder on request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Domain.Core.Common
{
    public class FontInfoProvider : IFontInfoProvider
    {
        private const string FileName = "FileName";
        private const string Font = "Font";
        private const string FontCode = "FontCode";
        private const string FontInfo = "FontInfo";
        private const string FontMetadataFile = "FontMetadata.xml";
        private const string Name = "Name";
        private const string SupportingFileNames = "SupportingFileNames";
        private const string Id = "ID";
        private const string Property = "Property";
        private const string Fonts = "Fonts";
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// Keyed by font code; filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly ConcurrentDictionary<int, FontMetadata> _cache;

        public FontInfoProvider(IAppEnvService appEnvService)
        {
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            _cache = LoadFontMetadataFromXml(appEnvService);
        }

        /// <summary>
        /// Returns the font metadata for the specified font identifier.
        /// </summary>
        public FontMetadata GetFontMetadata(int fontId)
        {
            // An unknown id yields the default value for FontMetadata rather than an exception.
            _cache.TryGetValue(fontId, out var fontMetadata);
            return fontMetadata;
        }

        public IList<FontMetadata> GetAvailableFonts()
        {
            return _cache.Values.ToList();
        }

        public string[] GetFontPaths(int fontId)
        {
            if (!_cache.TryGetValue(fontId, out var fontMetadata))
            {
                // Unknown fonts give an empty array, not null.
                return Array.Empty<string>();
            }

            var path = Path.Combine(_appEnvService.BelleRoDataPath, Fonts);
            // The main font file goes first, followed by each supporting file in stored order. For
            // example, FileName 'x.ttf' with supporting names 'y.ttf|z.ttf' gives three paths, all
            // under the fonts folder.
            var fontPaths = new string[fontMetadata.SupportingFileNames.Length + 1];
            fontPaths[0] = Path.Combine(path, fontMetadata.FileName);
            var i = 1;
            foreach(var supportingFileName in fontMetadata.SupportingFileNames)
            {
                fontPaths[i++] = Path.Combine(path, supportingFileName);
            }
            return fontPaths;
        }

        private static ConcurrentDictionary<int, FontMetadata> LoadFontMetadataFromXml(
            IAppEnvService appEnvService)
        {
            var fontMetaDatas = new ConcurrentDictionary<int, FontMetadata>();
            // Load the XML file.
            var path = Path.Combine(appEnvService.BelleRoDataPath, Fonts, FontMetadataFile);
            if (!File.Exists(path))
            {
                throw new InvalidOperationException("Font Metadata file not found");
            }

            var root = XDocument.Load(path).Element(FontInfo);
            // A document whose root element is not FontInfo loads as no fonts rather than failing.
            if (root == null)
            {
                return fontMetaDatas;
            }

            foreach (var element in root.Elements(Font))
            {
                var fontMetaData = GetFontMetadataFromFontElement(element);
                // TryAdd keeps the first element for a repeated font code and silently drops later
                // ones.
                fontMetaDatas.TryAdd(fontMetaData.Id, fontMetaData);
            }

            return fontMetaDatas;
        }

        /// <summary>
        /// Returns the font metadata from the font element.
        /// </summary>
        private static FontMetadata GetFontMetadataFromFontElement(XElement fontElement)
        {
            // Stays -1 when the element has no FontCode property. A non-numeric FontCode makes
            // int.Parse throw, which aborts the whole load and the constructor.
            var fontCode = -1;
            string name = null;
            string fileName = null;
            // Without a SupportingFileNames property the font has no extra files, so GetFontPaths
            // returns just the main file.
            var supportingFileNames = Array.Empty<string>();

            foreach (var property in fontElement.Elements(Property))
            {
                if (property.Attribute(Id)?.Value == FontCode)
                {
                    fontCode = int.Parse(property.Value, CultureInfo.InvariantCulture);
                }

                if (property.Attribute(Id)?.Value == Name)
                {
                    name = PrimitiveValueConverter.ConvertToString(property.Value);
                }

                if (property.Attribute(Id)?.Value == FileName)
                {
                    fileName = PrimitiveValueConverter.ConvertToString(property.Value);
                }

                if (property.Attribute(Id)?.Value == SupportingFileNames)
                {
                    // Supporting file names are stored pipe-separated in one property value.
                    supportingFileNames = PrimitiveValueConverter.ConvertToString(property.Value).Split('|');
                }
            }

            return new FontMetadata(fontCode, name, fileName, supportingFileNames);
        }
    }
}
