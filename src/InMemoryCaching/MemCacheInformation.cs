using System.Collections.Generic;

namespace Ralvenor.VoyagerLibrary.Core.Common.InMemoryCaching;

/// <summary>
/// Contains information pertaining to memory cache object data.
/// </summary>
public sealed class MemCacheInformation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="usage">Usage pattern for the operation.</param>
    /// <param name="tag">An object used as a tag.</param>
    /// <param name="relatedObjectNames">Related object names matching the operation.</param>
    public MemCacheInformation(MemCacheUsage usage, object tag, params string[] relatedObjectNames)
    {
        // Every other constructor chains here. The shorter overloads supply Default usage, a null
        // tag or no names.
        this.Usage = usage;
        // The names are copied into a new list, so later changes to the caller's array are not
        // seen here. Null or empty input gives an empty list, so RelatedObjectNames is never null
        // after construction.
        this.RelatedObjectNames = relatedObjectNames?.Length > 0
            ? [.. relatedObjectNames]
            : [];
        // Stored as given and may be null; it is only passed back to the caller.
        this.Tag = tag;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    public MemCacheInformation()
        : this(MemCacheUsage.Default, relatedObjectNames: null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="usage">Usage pattern for the operation.</param>
    public MemCacheInformation(MemCacheUsage usage)
        : this(usage, relatedObjectNames: null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="relatedObjectNames">Related object names matching the operation.</param>
    public MemCacheInformation(params string[] relatedObjectNames)
        : this(MemCacheUsage.Default, relatedObjectNames)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="tag">An object used as a tag.</param>
    public MemCacheInformation(object tag)
        : this(MemCacheUsage.Default, tag, relatedObjectNames: null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="usage">Usage pattern for the operation.</param>
    /// <param name="tag">An object used as a tag.</param>
    public MemCacheInformation(MemCacheUsage usage, object tag)
        : this(usage, tag, relatedObjectNames: null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="tag">An object used as a tag.</param>
    /// <param name="relatedObjectNames">Related object names matching the operation.</param>
    public MemCacheInformation(object tag, params string[] relatedObjectNames)
        : this(MemCacheUsage.Default, tag, relatedObjectNames)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MemCacheInformation"/> class. 
    /// </summary>
    /// <param name="usage">Usage pattern for the operation.</param>   
    /// <param name="relatedObjectNames">Related object names matching the operation.</param>
    public MemCacheInformation(MemCacheUsage usage, params string[] relatedObjectNames)
        : this(usage, tag: null, relatedObjectNames)
    {
    }

    /// <summary>
    /// Usage pattern for operation.
    /// </summary>
    public MemCacheUsage Usage { get; private set; }

    /// <summary>
    /// Related object names matching the operation.
    /// </summary>
    public List<string> RelatedObjectNames { get; private set; }

    /// <summary>
    /// Tag used by the caller.
    /// </summary>
    public object Tag { get; private set; }
}
