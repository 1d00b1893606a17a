// Stand-in for the CRM server: runs the plug-in with one operation's context and services.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xrm.Sdk;

namespace CRMStats_Plugin;

public class CrmHost : IServiceProvider, IOrganizationServiceFactory, ITracingService
{
    public readonly List<Entity> Created = new();
    public Guid? ServiceUserId;
    private RemoteExecutionContext context;

    public static void Main(string[] args)
    {
        foreach (Entity record in Run(args[0], args[1], int.Parse(args[2]), Guid.Parse(args[3])).Created)
            Console.WriteLine("{0} {1} {2} {3}", record.LogicalName, record["new_name"], record["new_entidad"],
                ((EntityReference)record["new_systemuserid"]).Id);
    }

    public static CrmHost Run(string message, string entity, int depth, Guid userId)
    {
        CrmHost host = new CrmHost { context = new RemoteExecutionContext
            { MessageName = message, PrimaryEntityName = entity, Depth = depth, UserId = userId } };
        new CRMStats_Plugin().Execute(host);
        return host;
    }

    public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : context;

    public IOrganizationService CreateOrganizationService(Guid? userId)
    {
        ServiceUserId = userId;
        IOrganizationService service = DispatchProxy.Create<IOrganizationService, OrganizationService>();
        ((OrganizationService)service).Created = Created;
        return service;
    }

    public void Trace(string format, params object[] args) => Console.Error.WriteLine(format, args);
}

public class OrganizationService : DispatchProxy
{
    public List<Entity> Created;

    /// <summary>
    /// Only Create is handled, by storing the entity and returning a new random Guid; every other
    /// IOrganizationService call throws NotSupportedException here, unlike the real service.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod.Name != "Create")
            throw new NotSupportedException(targetMethod.Name);
        Created.Add((Entity)args[0]);
        return Guid.NewGuid();
    }
}
