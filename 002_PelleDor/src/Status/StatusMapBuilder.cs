/*
 * Builds immutable status map snapshots whose items are the nodes produced by child builders. A
 * map counts as changed when its own fields, its properties, its set of children or any child has
 * changed. Build rebuilds the children first through NodesMapBuilder, so their events fire before
 * the map's own. It then publishes a StatusMap whose sync time is the latest of its own and its
 * children's. Snapshots forward event subscriptions to the builder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelleDor.Status
{
    using EventHandler = EventHandler<MapUpdatedEventArgs>;

    public class StatusMapBuilder : StatusNodeBuilder
    {
        private event EventHandler MapUpdated;
        private readonly NodesMapBuilder nodeMapBuilder = new NodesMapBuilder();

        public StatusMapBuilder(string mapId, bool? isNotifiable)
            : base(mapId, isNotifiable)
        {
        }

        public void AddNode(string id, StatusNodeBuilder subnode)
        {
            nodeMapBuilder.AddNode(id, subnode);
        }

        /// <summary>
        /// Drops the child builder without marking it removed, so the next Build just omits it from
        /// the items.
        /// </summary>
        public void RemoveNode(string id)
        {
            nodeMapBuilder.RemoveNode(id);
        }

        public override IStatusNode Build(bool triggerUpdateEvents)
        {
            if (isRemoved)
            {
                if (publishedNode != null)
                {
                    publishedNode = null;
                    if (triggerUpdateEvents)
                        TriggerUpdateEvents();
                }
                return publishedNode;
            }
            // An unchanged map returns the same snapshot object, so callers can compare snapshots
            // by reference.
            if (!HasChanges() && publishedNode != null)
                return publishedNode;
            hasChanges = false;
            var nodes = nodeMapBuilder.Build(triggerUpdateEvents);
            // An own time of 50 with children at 70 and -1 gives 70; with no children the child
            // value is -1.
            var syncTime = Math.Max(this.lastSyncTime, nodeMapBuilder.latestNodeChange);
            publishedNode = new StatusMap(this, id, isNotifiable, syncTime, propertiesBuilder.Build(), nodes);
            if (triggerUpdateEvents)
                TriggerUpdateEvents();
            return publishedNode;
        }

        public override bool HasChanges()
        {
            return base.HasChanges() || nodeMapBuilder.HasChanges();
        }

        public override void TriggerUpdateEvents()
        {
            base.TriggerUpdateEvents();
            if (publishedNode != null)
                MapUpdated?.Invoke(publishedNode, new MapUpdatedEventArgs(publishedNode as IStatusMap));
        }

        private class StatusMap : IStatusMap
        {
            private readonly StatusMapBuilder builder;

            public StatusMap(StatusMapBuilder builder, string id, bool? isNotifiable, long lastSyncTime, IReadOnlyDictionary<string, IStatusValue> properties, IReadOnlyDictionary<string, IStatusNode> items)
            {
                this.builder = builder;
                Id = id;
                IsNotifiable = isNotifiable;
                LastSyncTime = lastSyncTime;
                Properties = properties;
                Items = items;
            }

            public string Id { get; }

            public bool? IsNotifiable { get; }

            public long? LastSyncTime { get; }

            public IReadOnlyDictionary<string, IStatusValue> Properties { get; }

            public IReadOnlyDictionary<string, IStatusNode> Items { get; }

            event EventHandler<NodeRemovedEventArgs> IStatusNode.NodeRemoved
            {
                add { builder.NodeRemoved += value; }
                remove { builder.NodeRemoved -= value; }
            }

            /// <summary>
            /// A handler added to a snapshot that is no longer the published one, including after
            /// removal, is invoked at once with that snapshot, so the subscriber learns it holds an
            /// outdated map.
            /// </summary>
            event EventHandler<MapUpdatedEventArgs> IStatusMap.MapUpdated
            {
                add
                {
                    builder.MapUpdated += value;
                    if (!ReferenceEquals(builder.publishedNode, this))
                        value.Invoke(this, new MapUpdatedEventArgs(this));
                }
                remove { builder.MapUpdated -= value; }
            }
        }

        /// <summary>
        /// Tracks the child builders by id and caches the read-only dictionary of their built
        /// nodes.
        /// </summary>
        private class NodesMapBuilder
        {
            private readonly Dictionary<string, StatusNodeBuilder> builders;
            public IReadOnlyDictionary<string, IStatusNode> publishedNodes;
            private bool structureChanged;
            public long latestNodeChange = -1;

            public NodesMapBuilder()
            {
                builders = new Dictionary<string, StatusNodeBuilder>();
                // Starting as changed makes the first Build publish a dictionary even when there
                // are no children.
                structureChanged = true;
            }

            public void AddNode(string id, StatusNodeBuilder nodeBuilder)
            {
                if (builders.ContainsKey(id))
                    throw new ArgumentException($"Status node with key '{id}' already exists in the map");
                builders.Add(id, nodeBuilder);
                structureChanged = true;
            }

            public bool RemoveNode(string id)
            {
                // The |= keeps an earlier pending change. The return value is that combined flag,
                // so it can be true even when id was not present.
                return structureChanged |= builders.Remove(id);
            }

            public IReadOnlyDictionary<string, IStatusNode> Build(bool triggerUpdateEvents)
            {
                // When nothing changed, the cached dictionary is returned and latestNodeChange
                // keeps its value from the last real build.
                if (!HasChanges() && publishedNodes != null)
                    return publishedNodes;
                structureChanged = false;
                latestNodeChange = -1;
                var nodes = new Dictionary<string, IStatusNode>();
                foreach (var builder in builders)
                {
                    var node = builder.Value.Build(triggerUpdateEvents);
                    // Children whose Build returns null, such as removed ones, are left out, and a
                    // missing sync time counts as -1.
                    if (node != null)
                    {
                        nodes.Add(builder.Key, node);
                        latestNodeChange = Math.Max(latestNodeChange, node.LastSyncTime ?? -1);
                    }
                }
                publishedNodes = new ReadOnlyDictionary<string, IStatusNode>(nodes);
                return publishedNodes;
            }

            public bool HasChanges()
            {
                if (structureChanged)
                    return true;
                // Any child with changes makes the whole map changed, so a change deep in the tree
                // reaches the root.
                foreach (var node in builders.Values)
                    if (node.HasChanges())
                        return true;
                return false;
            }
        }
    }
}
