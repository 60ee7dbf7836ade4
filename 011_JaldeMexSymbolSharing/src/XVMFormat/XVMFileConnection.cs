namespace JaldeMex.SymbolSharing.XVMFormat
{
    /// <summary>
    /// Connection to an XVM (or XSY) variables exchange file, read only. Its two options are read back by index:
    /// Parameters[0] keeps only the HMI variables, Parameters[1] resolves symbols by name instead of ID (an application
    /// uploaded from the PLC keeps no IDs).
    /// </summary>
    public class XVMFileConnection : SimpleFileConnection
    {
        public XVMFileConnection(ModuleCommonBase TheModule) : base(SymbolsFormatAccess.Subscriber)
        {
            // The labels come with the module parameters, which also set the module's default resolution.
            string OnlyHMILabel = TheModule.GetLabel("OnlyHMIVariables");
            string UploadedProjectLabel = TheModule.GetLabel("UploadedProjectSupport");
            bool UploadedProjectByDefault = ((Module)TheModule).DefaultUploadedProjectSupportParameter;

            Parameters.Add(new XVMYesNoParameter("OnlyHMIVariables", OnlyHMILabel, "false", false));
            Parameters.Add(new XVMYesNoParameter("UploadedProjectSupport", UploadedProjectLabel, UploadedProjectByDefault ? "true" : "false", false));
        }
    }
}
