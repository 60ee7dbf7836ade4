/*
 * Adds editor metadata, an optional section index and optional search details to the navigation
 * identifier.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core.Events
{
    public class TextEditorObjectIdentifier : NavigationObjectIdentifier
    {
        public IDictionary<string, object> Metadata { get; set; }
        public int? SectionIndex { get; set; }
        public EditorSearchInfo SearchInfo { get; set; } = null;

        /// <summary>
        /// Every argument goes unchanged to the base constructor.
        /// </summary>
        public TextEditorObjectIdentifier(ObjectType objectType, string subtype, Guid uniqueId, Guid? screenUniqueId, string propertyFullName = null)
            : base(objectType, subtype, uniqueId, screenUniqueId, propertyFullName)
        {
        }

    }
}
