/*
 * Record of one validation result: level, message key, the ids and names of the object and
 * property, parent ids and metadata. GetParameters turns the 'Parameters' metadata entry into an
 * array for message formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public class ValidationModel
    {
        public ErrorLevel ErrorLevel { get; set; }

        public string ErrorMessageKey { get; set; }

        public Guid UniqueId { get; set; }

        public IDictionary<string, object> Metadata { get; internal set; }

        public string ObjectFullName { get; set; }

        public ObjectType? ObjectType { get; set; }

        public string SourceObjectType { get; set; }

        public string Subtype { get; set; }

        public Guid? ObjectUniqueId { get; set; }

        public IList<Guid> ParentIds { get; internal set; }

        public string PropertyFullName { get; set; }

        public string LocalizedPropertyName { get; set; }

        public bool IsInlineValidation { get; set; }

        public int? ScriptIndex { get; set; }

        /// <summary>
        /// A null parentId becomes a null array, so ParentIds stays null rather than becoming an
        /// empty list.
        /// </summary>
        public ValidationModel(Guid objectId, Guid? parentId, string objectFullName) :
            this(objectId, objectFullName, parentId == null ? null : new[] { parentId.Value })
        {
        }

        public ValidationModel(Guid objectId, string objectFullName, params Guid[] parentIds)
        {
            ObjectUniqueId = objectId;
            // Copies the ids into a new list, so later changes to the passed array do not affect
            // the model.
            if (parentIds != null) ParentIds = new List<Guid>(parentIds);
            ObjectFullName = objectFullName;
        }

        public ValidationModel()
        {
        }

        public object[] GetParameters()
        {
            if (this.Metadata == null || this.Metadata.Count == 0)
                return null;

            if (!this.Metadata.TryGetValue("Parameters", out var value))
                return null;

            if (value is object[] parameters)
                return parameters;

            // Strings are IEnumerable of chars, so they are excluded here and returned whole as
            // one parameter.
            if (value is IEnumerable values && !(value is string))
            {
                // For example, a List<object> holding 3 and "a" yields [3, "a"]; OfType also drops
                // any null items.
                return values.OfType<object>().ToArray();
            }

            // Any other single value, including a string, becomes a one-element array.
            return new[] { value };
        }
    }
}
