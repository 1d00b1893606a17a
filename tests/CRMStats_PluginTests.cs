/*
 * Runs the plug-in through CrmHost and checks what it creates: a depth-1 call yields one
 * new_estadistica record holding the message, entity and calling user, and a depth-2 call creates
 * nothing.
 */
using System;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace CRMStats_Plugin.Tests;

public class CRMStats_PluginTests
{
    [Fact]
    public void DirectCallCreatesOneRecordAsSystemAccount()
    {
        Guid userId = Guid.NewGuid();
        CrmHost host = CrmHost.Run("Update", "contact", 1, userId);

        Entity record = Assert.Single(host.Created);
        Assert.Equal("new_estadistica", record.LogicalName);
        Assert.Equal("Update", record["new_name"]);
        Assert.Equal("contact", record["new_entidad"]);
        Assert.Equal(new EntityReference("systemuser", userId), record["new_systemuserid"]);
        // A null user id passed to CreateOrganizationService means the plug-in asked for a service
        // running as the system account, not as the calling user.
        Assert.Null(host.ServiceUserId);
    }

    [Fact]
    public void NestedCallCreatesNothing()
    {
        Assert.Empty(CrmHost.Run("Create", "new_estadistica", 2, Guid.NewGuid()).Created);
    }
}
