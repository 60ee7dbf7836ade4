using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Produces the runtime data folder for a picture display, and the result always starts with
    /// "/".
    /// </summary>
    internal class PictureDisplayPropertyOutput : ScreenObjectPropertyGenerator
    {
        // In App, Start with '/'
        internal static readonly string ForwardSlash = "/";

        public PictureDisplayPropertyOutput(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, Guid? screenId) : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        protected override Task<(bool, bool, string, object)> GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            var handled = false;
            object value = null;

            if (property.Name == "DataFolderInRuntime")
            {
                handled = true;

                // To do validations to include "/" in the path because of C++ folder watch code dependency.  
                if ((int)PropertyObject.GetValue("DataDriveInRuntime") == (int)DataDriveInRuntime.SameAsPC)
                {
                    // From PC it will be complete resource path
                    if (!(PropertyObject.GetValue("DataFolderInPC") is ResourceValue dataFolderValue))
                    {
                        value = ForwardSlash;
                    }
                    else
                    {
                        // CH-21823(Bug) - Project level resources will not work if Pictures is in a sub folder
                        value = dataFolderValue.Type == ResourceType.ProjectLevel ? $"{ForwardSlash}{GetResourceValueAssociatedKey(dataFolderValue)}" : ForwardSlash;
                    }
                }
                else
                {
                    // In runtime it is the path entered by user in property grid
                    var dataFolderPath = PrimitiveValueConverter.ConvertToString(PropertyObject.GetValue("DataFolderInRuntime"));
                    // A leading "/" is added only when it is missing, so "pics" becomes "/pics"
                    // and "/pics" stays the same.
                    if (!dataFolderPath.StartsWith(ForwardSlash, StringComparison.InvariantCulture))
                    {
                        dataFolderPath = $"{ForwardSlash}{dataFolderPath}";
                    }

                    value = dataFolderPath;
                }
            }

            return Task.FromResult((handled, false, property.Name, value));
        }
    }
}
