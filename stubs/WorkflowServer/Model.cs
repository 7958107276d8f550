// Stand-in for the workflow server SDK's server, variable, category, asset, job, process and
// activity types and its tenant configuration: the server can't be had here. Only the members
// that part 011 calls; the services in Services.cs fill them from the in-memory store
// (ServerStore.cs).
using System.Collections.Generic;
using Agility.Sdk.Model.Categories;
using Agility.Sdk.Model.Jobs;
using StandIn.WorkflowServer;

namespace Agility.Sdk.Model.Server
{
    public class ServerIdentity
    {
        public string Id { get; set; }
    }

    public class ServerSettingsSummary
    {
        public string ServerId { get; set; }
    }

    /// <summary>
    /// The variables of one server whose id or name contains SearchText, ignoring case; no
    /// SearchText gives them all.
    /// </summary>
    public class ServerVariablesFilter
    {
        public ServerIdentity ServerIdentity { get; set; }
        public string SearchText { get; set; }
    }
}

namespace Agility.Sdk.Model.Variables
{
    public class VariableIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class VariableSummary
    {
        public VariableIdentity Identity { get; set; }
        public object Value { get; set; }
    }

    public class VariableSummaryCollection : List<VariableSummary> { }

    /// <summary>A new value for the server variable of that id.</summary>
    public class VariableValue2
    {
        public string Id { get; set; }
        public object Value { get; set; }
    }

    public class VariableValue2Collection : List<VariableValue2> { }

    /// <summary>The session variables whose id or name contains SearchText, ignoring case.</summary>
    public class SessionVariableFilter
    {
        public string SearchText { get; set; }
    }

    public class SessionVariable
    {
        public VariableIdentity Identity { get; set; }
        public CategoryIdentity Category { get; set; }
        public string Value { get; set; }
    }
}

namespace Agility.Sdk.Model.Categories
{
    public class CategoryIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Agility.Sdk.Model.Assets
{
    public class AssetIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public short AssetType { get; set; }
    }

    public class Asset
    {
        public AssetIdentity Identity { get; set; }
        public CategoryIdentity Category { get; set; }
        public string Description { get; set; }
        public byte[] AssetData { get; set; }
    }

    public class AssetSummary
    {
        public AssetIdentity Identity { get; set; }
        public string Description { get; set; }
    }

    public class AssetSummaryCollection : List<AssetSummary> { }
}

namespace Agility.Sdk.Model.Processes
{
    /// <summary>A process by its id or by its name.</summary>
    public class ProcessIdentity
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Agility.Sdk.Model.Jobs
{
    public class InputVariable
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public object Value { get; set; }
    }

    public class InputVariableCollection : List<InputVariable> { }

    public class JobInitialization
    {
        public InputVariableCollection InputVariables { get; set; }
    }
}

namespace Agility.Sdk.Model.Activities
{
    /// <summary>An activity of a job: the node it waits at, its embedded process count and name.</summary>
    public class JobActivityIdentity
    {
        public string JobId { get; set; }
        public short NodeId { get; set; }
        public short EmbeddedProcessCount { get; set; }
        public string ActivityName { get; set; }
    }

    public class ActivityVariables
    {
        public InputVariableCollection InputVariables { get; set; }
    }

    public class JobActivity
    {
        public ActivityVariables InputOutputVariables { get; set; }
    }
}

namespace Agility.Server.Common.Configuration
{
    public static class ApplicationSettings
    {
        /// <summary>The tenant of this server; null on a single-tenant server.</summary>
        public static string TenantCode
        {
            get { return ServerStore.Current.TenantCode; }
        }
    }
}
