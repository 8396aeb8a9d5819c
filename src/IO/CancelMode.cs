namespace Ralvenor.VoyagerLibrary.Core.Common.IO;

/// <summary>
/// Specifies whether a running operation should go on or stop
/// </summary>
public enum CancelMode
{
    /// <summary>
    /// Continue is 0, so a default CancelMode lets the operation go on.
    /// </summary>
    Continue = 0,

    Cancel = 1,
}
