namespace Domain.Core.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. The texts live in
    ///   Resources.resx beside this file, which the SDK embeds as Domain.Core.Properties.Resources.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Domain.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The export path is not valid..
        /// </summary>
        internal static string ERROR_MESSAGE_INVALID_PATH {
            get {
                return ResourceManager.GetString("ERROR_MESSAGE_INVALID_PATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access to the export path is denied..
        /// </summary>
        internal static string EXPORT_ERROR_MESSAGE_ACCESS_DENIED {
            get {
                return ResourceManager.GetString("EXPORT_ERROR_MESSAGE_ACCESS_DENIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The export file could not be written..
        /// </summary>
        internal static string EXPORT_ERROR_MESSAGE_IO_ERROR {
            get {
                return ResourceManager.GetString("EXPORT_ERROR_MESSAGE_IO_ERROR", resourceCulture);
            }
        }
    }
}
