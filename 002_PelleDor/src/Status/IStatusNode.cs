using System.Collections.Generic;

namespace PelleDor.Status {
    /// <summary>
    /// Represents a node inside a printer's status tree.
    /// </summary>
    public interface IStatusNode {

        /// <summary>
        /// Gets the unique identifier for this node.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets whether this node can be notified.
        /// </summary>
        bool? IsNotifiable { get; }

        /// <summary>
        /// Gets the time that this node has been synchronized with the printer.
        /// </summary>
        long? LastSyncTime { get; }

        /// <summary>
        /// Gets a dictionary of optional node properties.
        /// </summary>
        IReadOnlyDictionary<string, IStatusValue> Properties { get; }

    }
}
