namespace Ralvenor.VoyagerLibrary.Core.Common.IO;

/// <summary>
/// Represents a client side implementation of a cancelable progress
/// </summary>
public interface ICancelableProgress
{
    /// <summary>
    /// Return Cancel to stop the running operation.
    /// </summary>
    CancelMode OnProgress(object sender, EventArgs args);
}
