// Stand-in for the SAP connector's destinations (SAP.Middleware.Connector): a SAP system can't be
// had here. A destination's parameters come from the registered configuration; its host
// (AppServerHost, else MessageServerHost) names a folder on this machine and its SystemID the file
// <SystemID>.json in it, which holds the stand-in system (StandInSystem.cs).
using System;
using System.Collections.Generic;

namespace SAP.Middleware.Connector
{
    public interface IDestinationConfiguration
    {
        event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;

        /// <summary>Null for a name the configuration doesn't know.</summary>
        RfcConfigParameters GetParameters(string destinationName);

        bool ChangeEventsSupported();
    }

    public class RfcConfigParameters : Dictionary<string, string>
    {
        public const string Name = "NAME";
        public const string GroupName = "GROUP";
        public const string Client = "CLIENT";
        public const string AppServerHost = "ASHOST";
        public const string MessageServerHost = "MSHOST";
        public const string SystemNumber = "SYSNR";
        public const string SystemID = "SYSID";
        public const string Language = "LANG";
        public const string User = "USER";
        public const string Password = "PASSWD";

        public enum EventType { CHANGED }

        internal string Value(string key) => TryGetValue(key, out string value) && !string.IsNullOrEmpty(value) ? value : null;
    }

    public class RfcConfigurationEventArgs : EventArgs
    {
        public RfcConfigurationEventArgs(RfcConfigParameters.EventType type, RfcConfigParameters parameters)
        {
        }
    }

    /// <summary>
    /// Holds the one registered configuration and the destinations built from it, by name; a
    /// change event of the configuration drops the destination, so the next look-up reads the new
    /// parameters.
    /// </summary>
    public static class RfcDestinationManager
    {
        public delegate void ConfigurationChangeHandler(string destinationName, RfcConfigurationEventArgs args);

        private static readonly object sync = new object();
        private static readonly Dictionary<string, RfcDestination> destinations = new Dictionary<string, RfcDestination>();
        private static IDestinationConfiguration configuration;

        public static void RegisterDestinationConfiguration(IDestinationConfiguration config)
        {
            lock (sync)
            {
                if (configuration != null)
                {
                    throw new RfcBaseException("A destination configuration is already registered.");
                }
                configuration = config;
                if (config.ChangeEventsSupported())
                {
                    config.ConfigurationChanged += Changed;
                }
            }
        }

        public static void UnregisterDestinationConfiguration(IDestinationConfiguration config)
        {
            lock (sync)
            {
                if (configuration != config)
                {
                    throw new RfcBaseException("This destination configuration is not registered.");
                }
                config.ConfigurationChanged -= Changed;
                configuration = null;
                destinations.Clear();
            }
        }

        public static RfcDestination GetDestination(string name)
        {
            lock (sync)
            {
                if (destinations.TryGetValue(name, out RfcDestination destination))
                {
                    return destination;
                }
                RfcConfigParameters parameters = configuration?.GetParameters(name);
                if (parameters == null)
                {
                    throw new RfcBaseException("Destination " + name + " is not configured.");
                }
                return destinations[name] = new RfcDestination(parameters);
            }
        }

        private static void Changed(string destinationName, RfcConfigurationEventArgs args)
        {
            lock (sync)
            {
                destinations.Remove(destinationName);
            }
        }
    }

    public class RfcDestination
    {
        internal RfcDestination(RfcConfigParameters parameters)
        {
            Parameters = parameters;
        }

        public RfcConfigParameters Parameters { get; }

        public RfcRepository Repository => new RfcRepository(System);

        /// <summary>Reaches the system, or throws RfcCommunicationException.</summary>
        public void Ping() => _ = System;

        /// <summary>Read anew on each call, as a server is asked anew.</summary>
        internal StandInSystem System => StandInSystem.Load(Parameters);
    }

    public class RfcRepository
    {
        private readonly StandInSystem system;

        internal RfcRepository(StandInSystem system)
        {
            this.system = system;
        }

        public IRfcFunction CreateFunction(string name)
        {
            if (!system.Knows(name))
            {
                throw new RfcBaseException("Function module " + name + " does not exist in the SAP system.");
            }
            return new RfcFunction(name, system.LineTypes(name));
        }
    }

    /// <summary>
    /// A context keeps one session in SAP between the calls it spans; the stand-in system keeps no
    /// session state (each call is answered from its file), so there is nothing to hold.
    /// </summary>
    public static class RfcSessionManager
    {
        public static void BeginContext(RfcDestination destination)
        {
        }

        public static void EndContext(RfcDestination destination)
        {
        }
    }

    public class RfcTID
    {
    }

    public class RfcTransaction
    {
        private readonly RfcTID tid;

        public RfcTransaction()
        {
        }

        public RfcTransaction(RfcTID tid)
        {
            this.tid = tid;
        }
    }

    public class RfcBaseException : Exception
    {
        public RfcBaseException(string message) : base(message)
        {
        }
    }

    public class RfcCommunicationException : RfcBaseException
    {
        public RfcCommunicationException(string message) : base(message)
        {
        }
    }
}
