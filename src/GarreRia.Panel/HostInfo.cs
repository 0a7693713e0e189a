using System;

namespace GarreRia.Panel;

/// <summary>The editor that hosts the plugin: name, version and where saves live.</summary>
public sealed class HostInfo
{
    /// <summary>Client identifier of the hosting editor.</summary>
    public string Client { get; set; } = "";

    /// <summary>Display name of the hosting program.</summary>
    public string ProgramName { get; set; } = "";

    /// <summary>Version of the plugin itself.</summary>
    public string ClientVersion { get; set; } = "1.0.0";

    /// <summary>The editor's own version. Optional.</summary>
    public string? HostVersion { get; set; } = "";

    /// <summary>Folder where the host keeps its save files.</summary>
    public string? SaveFolder { get; set; }

    /// <summary>Name of the current project.</summary>
    public string ProjectName { get; set; }

    /// <summary>Owner handle, so dialogs stay above the editor.</summary>
    public IntPtr OwnerHandle { get; set; }

    /// <summary>Overrides the API host.</summary>
    public string? BaseUrl { get; set; }
}
