/*
 * Turns a language text into a flat property collection. The text's Id, converted to a string,
 * serves as its name in both the "Name" property and the metadata, and "@IgnoreNameValidation" is
 * set to true. Each entry in Texts then adds one String property keyed by its key's ToDbString
 * form. For example, a text with two translations gives six properties.
 */
using System;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageTextSourceInfoProvider : SourceInfoProviderBase<ILanguageService, LanguageText>
    {
        public LanguageTextSourceInfoProvider(ILanguageService service) : base(service)
        {
        }

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(LanguageText model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            string name = PrimitiveValueConverter.ConvertToString(model.Id);

            var metadata = new ObjectMetadata(ObjectType.LanguageText, null, model.UniqueId, name);

            PropertyInfoCollection res = new PropertyInfoCollection
            {
                new PropertyInfo(nameof(LanguageText.Id), model.Id, PrimitiveType.Int64),
                new PropertyInfo("Name", name, PrimitiveType.String),
                new PropertyInfo("@IgnoreNameValidation", true, PrimitiveType.Boolean),
                new PropertyInfo("@ObjectMetadata", metadata, PrimitiveType.String)
            };

            res.AddRange(model.Texts.Select(kv => new PropertyInfo(kv.Key.ToDbString(), kv.Value, PrimitiveType.String)));

            return res;
        }
    }
}
