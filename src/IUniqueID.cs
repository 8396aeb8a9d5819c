/*
 * Exposes a Guid that identifies the implementing object.
 */
namespace Ralvenor.VoyagerLibrary.Core.Common;

public interface IUniqueID
{
    Guid UniqueID { get; }
}
