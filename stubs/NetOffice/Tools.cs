// Stand-in for Word's object model (NetOffice): the add-in attributes and connection types of NetOffice.Tools.
using System;

namespace NetOffice.Tools
{
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
        ext_cm_External = 2,
        ext_cm_CommandLine = 3,
        ext_cm_Solution = 4,
        ext_cm_UISetup = 5
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
        ext_dm_UISetupComplete = 2,
        ext_dm_SolutionClosed = 3
    }

    public enum RegistrySaveLocation
    {
        InstallScopeCurrentUser = 0,
        LocalMachine = 3
    }

    public delegate void OnConnectionEventHandler(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);

    public delegate void OnDisconnectionEventHandler(ext_DisconnectMode removeMode, ref Array custom);

    /// <summary>Name, description and load behaviour the add-in registers with.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class COMAddinAttribute : Attribute
    {
        public COMAddinAttribute(string name, string description, int loadBehavior)
        {
            Name = name;
            Description = description;
            LoadBehavior = loadBehavior;
        }

        public string Name { get; }
        public string Description { get; }
        public int LoadBehavior { get; }
    }

    /// <summary>Names the embedded resource holding the ribbon XML.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomUIAttribute : Attribute
    {
        public CustomUIAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>Where the add-in is registered.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegistryLocationAttribute : Attribute
    {
        public RegistryLocationAttribute(RegistrySaveLocation value)
        {
            Value = value;
        }

        public RegistrySaveLocation Value { get; }
    }
}
