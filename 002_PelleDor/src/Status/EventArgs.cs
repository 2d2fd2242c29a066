using System;

namespace PelleDor.Status
{
    /// <summary>
    /// The event arguments indicating that a node has been removed.
    /// </summary>
    public sealed class NodeRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the unique identifier for the removed node.
        /// </summary>
        public string RemovedNodeId { get; }

        public NodeRemovedEventArgs(string nodeId) => RemovedNodeId = nodeId;
    }

    /// <summary>
    /// The event arguments indicating that a field has been updated.
    /// </summary>
    public sealed class FieldUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the field that has been updated.
        /// </summary>
        public IStatusField UpdatedField { get; }

        public FieldUpdatedEventArgs(IStatusField updatedField) => UpdatedField = updatedField;
    }

    /// <summary>
    /// The event arguments indicating that a map has been updated.
    /// </summary>
    public sealed class MapUpdatedEventArgs
    {
        /// <summary>
        /// Gets the map that has been updated.
        /// </summary>
        public IStatusMap UpdatedMap { get; }

        public MapUpdatedEventArgs(IStatusMap updatedMap) => UpdatedMap = updatedMap;
    }

    /// <summary>
    /// The event arguments indicating that an array has been updated.
    /// </summary>
    public sealed class ArrayChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the array that has been updated.
        /// </summary>
        public IStatusArray UpdatedArray { get; }

        public ArrayChangedEventArgs(IStatusArray updatedArray) => UpdatedArray = updatedArray;
    }

    /// <summary>
    /// Describes an item that has been added, set or removed in an array.
    /// </summary>
    public struct ArrayChange
    {
        /// <summary>
        /// Gets the kind of this array change.
        /// </summary>
        public ArrayChangeType ChangeType { get; }

        /// <summary>
        /// Gets the index of the changed item.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the item that has been added or set.
        /// </summary>
        public IStatusNode Item { get; }
    }
}
