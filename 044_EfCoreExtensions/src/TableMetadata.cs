using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace EfCore.Extensions
{
    /// <summary>
    /// What a bulk command needs from the EF Core model for one entity type: the table, each
    /// column by property name, the properties written and matched by, and how each value is read
    /// and converted.
    /// </summary>
    internal class TableMetadata
    {
        private readonly Dictionary<string, PropertyAccessor> _propertyAccessors =
            new Dictionary<string, PropertyAccessor>();

        private readonly Dictionary<string, ValueConverter> _converters = new Dictionary<string, ValueConverter>();
        private readonly HashSet<string> _shadowProperties = new HashSet<string>();

        private TableMetadata(Type entityType, string tableName)
        {
            EntityType = entityType;
            TableName = tableName;
        }

        public Type EntityType { get; }
        public string TableName { get; }

        /// <summary>
        /// Every mapped column, keyed by property name; a shadow foreign key reached through a
        /// navigation is keyed by its path, such as "Details.Id".
        /// </summary>
        public IDictionary<string, string> Columns { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The properties an operation writes: PropertiesToInclude (all when null) less
        /// PropertiesToExclude.
        /// </summary>
        public ISet<string> WrittenProperties { get; } = new HashSet<string>();

        /// <summary>
        /// The properties a row is found by for an update: UpdateByProperties, else the primary key.
        /// </summary>
        public IList<string> MatchProperties { get; } = new List<string>();

        public static TableMetadata CreateInstance(DbContext dbContext, Type entityType,
            InsertOperationParams? operationParams)
        {
            IEntityType modelEntityType = dbContext.Model.FindEntityType(entityType) ??
                                          throw new InvalidOperationException(
                                              "Entity type '" + entityType.Name + "' is not part of the model.");
            var metadata = new TableMetadata(entityType, modelEntityType.GetTableName());
            var includes = operationParams?.PropertiesToInclude;
            var excludes = operationParams?.PropertiesToExclude;
            var matchNames = operationParams?.UpdateByProperties is { Count: > 0 } updateBy
                ? updateBy
                : modelEntityType.FindPrimaryKey()?.Properties.Select(p => p.Name).ToList() ?? new List<string>();

            foreach (IProperty property in modelEntityType.GetProperties())
            {
                string name = metadata.AddProperty(property);
                metadata.Columns.Add(name, property.GetColumnName());

                if ((includes == null || includes.Contains(property.Name)) &&
                    (excludes == null || !excludes.Contains(property.Name)))
                {
                    metadata.WrittenProperties.Add(name);
                }

                if (matchNames.Contains(property.Name))
                {
                    metadata.MatchProperties.Add(name);
                }
            }

            if (metadata.MatchProperties.Count != matchNames.Count)
            {
                throw new InvalidOperationException("UpdateByProperties names a property that entity type '" +
                                                    entityType.Name + "' does not map.");
            }

            return metadata;
        }

        /// <summary>
        /// Caches the accessor and converter of a property and returns the name it is known by.
        /// </summary>
        private string AddProperty(IProperty property)
        {
            string name = property.Name;
            var converter = property.FindTypeMapping()?.Converter;

            if (property.PropertyInfo != null)
            {
                _propertyAccessors[name] = new PropertyAccessor(property.PropertyInfo);
            }
            else if (property.IsShadowProperty())
            {
                // A shadow foreign key has no CLR value of its own, but the navigation to its
                // principal does: "Details.Id" is read as Details, then Details_Id on that object.
                var foreignKey = property.GetContainingForeignKeys()
                    .FirstOrDefault(fk => fk.DependentToPrincipal?.PropertyInfo != null);
                var principalProperty =
                    foreignKey?.PrincipalKey.Properties[foreignKey.Properties.ToList().IndexOf(property)];
                if (principalProperty?.PropertyInfo != null)
                {
                    var navigation = foreignKey!.DependentToPrincipal;
                    name = navigation.Name + "." + principalProperty.Name;
                    _propertyAccessors[navigation.Name] = new PropertyAccessor(navigation.PropertyInfo);
                    _propertyAccessors[navigation.Name + "_" + principalProperty.Name] =
                        new PropertyAccessor(principalProperty.PropertyInfo);
                }
                else
                {
                    _shadowProperties.Add(name);
                }
            }

            if (converter != null)
            {
                _converters[name] = converter;
            }

            return name;
        }

        public bool IsShadowProperty(string propertyName)
        {
            return _shadowProperties.Contains(propertyName);
        }

        public PropertyAccessor GetPropertyAccessor(string propertyName)
        {
            return _propertyAccessors[propertyName];
        }

        public ValueConverter? GetConverter(string propertyName)
        {
            return _converters.TryGetValue(propertyName, out var converter) ? converter : null;
        }
    }
}
