namespace MELSALIO.Swf.DeviceExplorer.Properties {
    
    
    /// <summary>
    ///   Gives the resource manager of Resources.resx (DeviceName, DeviceType, Description,
    ///   SystemDevices), which DeviceTranslationSource reads by key.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MELSALIO.Swf.DeviceExplorer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
