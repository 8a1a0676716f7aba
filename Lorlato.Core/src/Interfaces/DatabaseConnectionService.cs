/*
 * Plain option and result types passed to and from database operations. They cover discovery scan
 * switches with an eight-second default timeout, a connection outcome built through its Ok and
 * Fail factories, query limits, a paged table browse request, and a single-row edit request. Apart
 * from defaults and the two factories they hold no logic.
 */
using System;
using System.Collections.Generic;
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public sealed class DatabaseDiscoveryOptions
{
    public bool ScanKubernetes { get; set; }
    /// <summary>
    /// Local-port and container scans are on by default; Kubernetes scanning has to be switched on.
    /// </summary>
    public bool ScanLocalPorts { get; set; } = true;
    public bool ScanContainers { get; set; } = true;
    public List<string> ExtraHosts { get; set; } = new();
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(8);
}

public sealed class DatabaseConnectionResult
{
    public bool Success { get; init; }
    public string Message { get; init; } = string.Empty;
    public TimeSpan Duration { get; init; }

    /// <summary>Server version string, when the connection got far enough to report one.</summary>
    public string? ServerVersion { get; init; }

    /// <summary>
    /// The message is the version with "Connected · " in front, so version "16.2" gives "Connected
    /// · 16.2"; ServerVersion keeps the bare version.
    /// </summary>
    public static DatabaseConnectionResult Ok(string version, TimeSpan duration) => new()
    {
        Success = true,
        Message = "Connected · " + version,
        Duration = duration,
        ServerVersion = version,
    };

    /// <summary>
    /// A failure leaves ServerVersion null and uses the reason as the message word for word.
    /// </summary>
    public static DatabaseConnectionResult Fail(string reason, TimeSpan duration) => new()
    {
        Success = false,
        Message = reason,
        Duration = duration,
    };
}

public sealed class DatabaseQueryOptions
{
    public int RowLimit { get; set; } = 1_000;
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

    /// <summary>Off by default.</summary>
    public bool WrapInTransaction { get; set; }
}

/// <summary>A named page of a table, with optional sort and filter.</summary>
public sealed class DatabaseTableBrowseRequest
{
    public string? Schema { get; set; }
    public string Table { get; set; } = string.Empty;
    public int PageIndex { get; set; }
    public int PageSize { get; set; } = 200;
    public string? SortColumn { get; set; }
    public bool SortDescending { get; set; }
    public string? Filter { get; set; }
}

/// <summary>One edited, inserted or deleted row.</summary>
public sealed class DatabaseRowEditRequest
{
    public string? Schema { get; set; }
    public string Table { get; set; } = string.Empty;
    public DatabaseRowIdentity Identity { get; set; } = new();
    public Dictionary<string, string> Changes { get; set; } = new();
    public bool IsInsert { get; set; }
    public bool IsDelete { get; set; }
}
