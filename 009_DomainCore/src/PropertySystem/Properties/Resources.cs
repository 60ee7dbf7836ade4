namespace Domain.Core.PropertySystem.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   The messages are in Resources.resx beside this file; the file names match, so the
    ///   resources are embedded as Domain.Core.PropertySystem.Properties.Resources.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Domain.Core.PropertySystem.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Mandatory acknowledgement can be set only when the HiLo status behavior is Persistent..
        /// </summary>
        internal static string ERROR_MESSAGE_MANDATEACK_ERROR_FOR_KEEPACTIVE {
            get {
                return ResourceManager.GetString("ERROR_MESSAGE_MANDATEACK_ERROR_FOR_KEEPACTIVE", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The data type does not match..
        /// </summary>
        internal static string ERROR_MESSAGE_TYPE_MISMATCH {
            get {
                return ResourceManager.GetString("ERROR_MESSAGE_TYPE_MISMATCH", resourceCulture);
            }
        }
    }
}
