using System;
using System.Collections.Generic;

namespace PelleDor.Status {
    /// <summary>
    /// Represents an array inside a printer's status tree.
    /// </summary>
    public interface IStatusArray : IStatusNode {
        /// <summary>
        /// Gets the items inside this array.
        /// </summary>
        IReadOnlyList<IStatusNode> Items { get; }

        /// <summary>
        /// An event that gets triggered whenever this array has been updated.
        /// </summary>
        event EventHandler<ArrayChangedEventArgs> ArrayUpdated;

        /// <summary>
        /// An event that gets triggered whenever an item has been removed from this array.
        /// </summary>
        event EventHandler<NodeRemovedEventArgs> NodeRemoved;
    }
}
