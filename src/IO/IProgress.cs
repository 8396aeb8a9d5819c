namespace Ralvenor.VoyagerLibrary.Core.Common.IO;

/// <summary>
/// Base interface for the Progress class
/// </summary>
public interface IProgress
{
    /// <summary>
    /// Called by the Progress subsystem when the operation progress.
    /// </summary>
    /// <param name="sender">The object that runs the progress</param>
    /// <param name="args">The progress args. Could be null.</param>
    void OnProgress(object sender, EventArgs args);
}
