/*
 * Logs each message this plugin runs on as a new_estadistica record holding the message name,
 * primary entity name and calling user. Only top-level calls are logged, and any exception is
 * traced and then rethrown.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CRMStats_Plugin
{
    public class CRMStats_Plugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            ITracingService tracingService = null;

            try
            {
                tracingService =
                  (ITracingService)serviceProvider.GetService(typeof(ITracingService));

                IPluginExecutionContext context =
                  (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
                IOrganizationServiceFactory serviceFactory =
                  (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));

                // Depth is 1 for a call from outside the platform, and calls made by plugins run
                // deeper, so if the Create below fires this plugin again it is skipped.
                if (context.Depth < 2)
                {
                    // Passing null runs the service as the system user, not the caller.
                    IOrganizationService service = serviceFactory.CreateOrganizationService(null);
                    Entity estadistica = new Entity("new_estadistica");
                    estadistica.Attributes["new_name"] = context.MessageName;
                    estadistica.Attributes["new_entidad"] = context.PrimaryEntityName;
                    estadistica.Attributes["new_systemuserid"] = new EntityReference("systemuser", context.UserId);
                    service.Create(estadistica);
                }
            }

            catch (Exception ex)
            {
                tracingService.Trace(
                "CRMStats_Plugin[Execute()] {0}", "Execution Error: " + ex.Message + "-" + ex.StackTrace);
                // Rethrowing fails the triggering operation.
                throw ex;
            }
        }
    }
}
