namespace Ralvenor.VoyagerLibrary.Core.Common.IO;

/// <summary>
/// Asks a client whether a running operation should go on or stop
/// </summary>
public delegate CancelMode Cancelable(object userState);
