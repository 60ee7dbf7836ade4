/*
 * Turns a language table into a flat property collection holding its Name, Id, FontType and Order,
 * each tagged with a primitive type. It also adds an "@ObjectMetadata" entry built from the
 * table's UniqueId and Name, tagged as String. A null table throws ArgumentNullException.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageTableSourceInfoProvider : SourceInfoProviderBase<ILanguageService, LanguageTable>
    {
        public LanguageTableSourceInfoProvider(ILanguageService service) : base(service)
        {
        }

        public override PropertyInfoCollection ConvertToPropertyInfoCollection(LanguageTable model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            PropertyInfoCollection res = new PropertyInfoCollection
            {
                new PropertyInfo(nameof(LanguageTable.Name), model.Name, PrimitiveType.String),
                new PropertyInfo(nameof(LanguageTable.Id), model.Id, PrimitiveType.Int64),
                new PropertyInfo(nameof(LanguageTable.FontType), model.FontType, PrimitiveType.Int32),
                new PropertyInfo(nameof(LanguageTable.Order), model.Order, PrimitiveType.Int32)
            };

            var metadata = new ObjectMetadata(ObjectType.LanguageTable, null, model.UniqueId, model.Name);
            res.Add(new PropertyInfo("@ObjectMetadata", metadata, PrimitiveType.String));

            return res;
        }
    }
}
