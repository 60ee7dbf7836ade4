/*
 * Context for width and height editors that, while objects are checked, tracks the actual size
 * they share and the smallest actual size among them. Only GraphicObject instances are accepted.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using System;
using System.Collections.Generic;

namespace Bellero.Core.PropertyInspector
{
    public class DimensionPropertyEditorItemContext : PropertyEditorItemContext
    {
        private const string WidthProperty = "Width";

        public DimensionPropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition)
            : base(name, fullName, type, propertyObjects, primaryPropertyDefinition)
        {}

        public int? ActualSize { get; private set; }
        public int MinActualSize { get; private set; }

        protected override bool CheckAndPrepareForObjectOverride(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
        {
            if(!(propertyObject is GraphicObject graphicObject))
            {
                return false;
            }

            // An explicitly set value takes precedence. Otherwise the name chooses: ActualWidth
            // for "Width" and ActualHeight for any other name.
            var value = graphicObject.GetValueOrDefault<int?>(FullName, null) ?? (Name == WidthProperty ? graphicObject.ActualWidth : graphicObject.ActualHeight);
            // The primary object seeds both values, so it must be checked before the others. For
            // example, primary 100 followed by 80 gives MinActualSize 80 and ActualSize null.
            if(primaryObject)
            {
                ActualSize = value;
                MinActualSize = value;
            }
            else
            {
                MinActualSize = Math.Min(value, MinActualSize);
                if(ActualSize != value)
                {
                    ActualSize = null;
                }
            }
            return base.CheckAndPrepareForObjectOverride(propertyObject, editorContext, primaryObject);
        }
    }
}
