/*
 * Configures log4net from an XML configuration embedded as a manifest resource in the executing
 * assembly, found by its full resource name.
 */
using System.Reflection;
using log4net;

namespace MELSALIO.Swf.Infrastructure.Services.Logging
{
    public class Logger
    {
        public static void Setup()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var name = "MELSALIO.Swf.Infrastructure.Services.log4net.config";
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                log4net.Config.XmlConfigurator.Configure(stream);
            }
        }
    }
}
