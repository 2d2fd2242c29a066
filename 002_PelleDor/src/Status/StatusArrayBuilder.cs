using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelleDor.Status
{
    /// <summary>
    /// A type for building <see cref="IStatusArray"/> instances.
    /// </summary>
    public class StatusArrayBuilder : StatusNodeBuilder
    {
        /// <summary>
        /// Private to this builder; the published StatusArray forwards its ArrayUpdated
        /// subscriptions here.
        /// </summary>
        private event EventHandler<ArrayChangedEventArgs> ArrayUpdated;

        private readonly NodesArrayBuilder nodesArrayBuilder = new NodesArrayBuilder();

        /// <summary>
        /// Initializes a new <see cref="StatusArrayBuilder"/> instance.
        /// </summary>
        /// <param name="mapId">Unique identifier for this array.</param>
        /// <param name="isNotifiable">Indicates whether this array can be notified.</param>
        public StatusArrayBuilder(string mapId, bool? isNotifiable) : base(mapId, isNotifiable)
        {
        }

        /// <summary>
        /// Adds a node to this array.
        /// </summary>
        /// <param name="subnode"></param>
        public void AddNode(StatusNodeBuilder subnode) 
        {
            nodesArrayBuilder.AddNode(subnode);
        }

        /// <summary>
        /// Removes a node from this array.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveNode(int index)
        {
            nodesArrayBuilder.RemoveNode(index);
        }

        /// <summary>
        /// Returns null after removal; the update events fire only on the first Build after
        /// removal, while publishedNode is still set.
        /// </summary>
        public override IStatusNode Build(bool triggerUpdateEvents) 
        {
            if (isRemoved) 
            {
                // Report removal, if this is the first time we get removed
                if (publishedNode != null) 
                {
                    publishedNode = null;
                    if (triggerUpdateEvents) 
                    {
                        TriggerUpdateEvents();
                    }
                }
                return publishedNode;
            }

            // return cached map if no changes (as its immutable)
            if (!HasChanges() && publishedNode != null) 
            {
                return publishedNode;
            }

            // The flag is cleared before the child builds, so a change made during those builds is
            // seen on the next Build.
            hasChanges = false;
            var items = nodesArrayBuilder.Build(triggerUpdateEvents);

            // Sync time is the newer of this node's own time and any child's; with no children
            // latestNodeChange is -1.
            var newSyncTime = Math.Max(this.lastSyncTime, nodesArrayBuilder.latestNodeChange);
            publishedNode = new StatusArray(this, this.id, this.isNotifiable, newSyncTime, propertiesBuilder.Build(), items);

            if (triggerUpdateEvents) 
            {
                TriggerUpdateEvents();
            }

            return publishedNode;
        }

        public override bool HasChanges() 
        {
            return base.HasChanges() || nodesArrayBuilder.HasChanges();
        }

        public override void TriggerUpdateEvents() 
        {
            base.TriggerUpdateEvents();
            if (publishedNode != null) 
            {
                // The sender and the argument are the same new published node.
                ArrayUpdated?.Invoke(publishedNode, new ArrayChangedEventArgs(publishedNode as IStatusArray));
            }
        }

        private class StatusArray : IStatusArray
        {
            private readonly StatusArrayBuilder builder;

            public string Id { get; }
            public bool? IsNotifiable { get; }
            public long? LastSyncTime { get; }
            public IReadOnlyDictionary<string, IStatusValue> Properties { get; }
            public IReadOnlyList<IStatusNode> Items { get; }

            public event EventHandler<ArrayChangedEventArgs> ArrayUpdated { add { builder.ArrayUpdated += value; } remove { builder.ArrayUpdated -= value; } }
            public event EventHandler<NodeRemovedEventArgs> NodeRemoved { add { builder.NodeRemoved += value; } remove { builder.NodeRemoved -= value; } }

            public StatusArray(StatusArrayBuilder builder, string id, bool? isNotifiable, long lastSyncTime,
                IReadOnlyDictionary<string, IStatusValue> properties, IReadOnlyList<IStatusNode> items) 
            {
                this.builder = builder;
                Id = id;
                IsNotifiable = isNotifiable;
                LastSyncTime = lastSyncTime;
                Properties = properties;
                Items = items;

            }
        }
        /// <summary>
        /// Keeps child builders in order and republishes the item list only when the structure or a
        /// child has changed.
        /// </summary>
        private class NodesArrayBuilder
        {
            private readonly List<StatusNodeBuilder> builders;
            private bool structureChanged = false;
            public IReadOnlyList<IStatusNode> publishedNodes = null;
            public long latestNodeChange = -1;

            public NodesArrayBuilder()
            {
                builders = new List<StatusNodeBuilder>();
                structureChanged = true;
            }
            /// <summary>
            /// Adds a node.
            /// </summary>
            /// <param name="nodeBuilder"></param>
            public void AddNode(StatusNodeBuilder nodeBuilder)
            {
                // Duplicates are checked by reference, so a second builder with the same id is
                // allowed.
                if (builders.Contains(nodeBuilder))
                {
                    throw new ArgumentException($"Status node with id '{nodeBuilder?.id}' already exists in the array");
                }

                builders.Add(nodeBuilder);
                structureChanged = true;
            }

            /// <summary>
            /// Removes a node.
            /// </summary>
            /// <param name="index"></param>
            public void RemoveNode(int index)
            {
                // Removes the builder without building it as removed, so the removed child fires
                // no removal event.
                builders.RemoveAt(index);
                structureChanged = true;
            }

            /// <summary>
            /// Publishes the built IStatusNode items.
            /// </summary>
            /// <returns>A IReadOnlyList with the items.</returns>
            public IReadOnlyList<IStatusNode> Build(bool triggerUpdateEvents)
            {
                if (!HasChanges() && publishedNodes != null)
                {
                    return publishedNodes;
                }

                structureChanged = false;
                // Reset before the scan so a removed child's time no longer counts.
                latestNodeChange = -1;
                var nodes = new List<IStatusNode>();

                foreach (var nodeBuilder in builders)
                {
                    var node = nodeBuilder.Build(triggerUpdateEvents);
                    // Removed children build to null and are left out of the items.
                    if (node != null)
                    {
                        nodes.Add(node);
                        latestNodeChange = Math.Max(latestNodeChange, node.LastSyncTime ?? -1);
                    }
                }

                return publishedNodes = new ReadOnlyCollection<IStatusNode>(nodes);
            }

            /// <summary>
            /// Determines whether this builder has any changes since the last publish event.
            /// </summary>
            /// <returns>True if it has any changes since the last publishing, false otherwise.</returns>
            public bool HasChanges()
            {
                if (structureChanged)
                {
                    return true; // Changes are in additions and removals
                }

                foreach (var builder in builders)
                {
                    if (builder.HasChanges())
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
