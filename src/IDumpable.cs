namespace Ralvenor.VoyagerLibrary.Core.Common;

/// <summary>
/// This interface represents a entity that supports dumping the internals of the entity
/// for troubleshooting / tracing
/// </summary>
public interface IDumpable
{
    /// <summary>
    /// Dump the given entity using the given indent level
    /// </summary>
    /// <param name="indentLevel">Indent level for the logging in log method</param>
    /// <param name="deep">
    /// Deep usually means that the entity should cascade the dump
    /// functionality to other entities - if false then dump only the specific entity data
    /// </param>
    string Dump(int indentLevel, bool deep);

    /// <summary>
    /// Simple default convenience for the dumper
    /// </summary>
    string Dump();
}
