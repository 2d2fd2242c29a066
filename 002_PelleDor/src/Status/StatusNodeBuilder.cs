/*
 * Holds the state and rules shared by status node builders: an id, a notifiable flag, properties,
 * a change flag, a removed flag, a sync time and the last published snapshot. Subclasses build
 * snapshots in Build and reuse publishedNode while HasChanges is false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelleDor.Status
{
    public abstract class StatusNodeBuilder
    {
        public readonly string id;
        public readonly bool? isNotifiable;
        protected readonly PropertiesBuilder propertiesBuilder;
        protected bool hasChanges;
        protected bool isRemoved;
        protected long lastSyncTime = -1;
        protected IStatusNode publishedNode;

        protected event EventHandler<NodeRemovedEventArgs> NodeRemoved;

        protected StatusNodeBuilder(string id, bool? isNotifiable)
        {
            this.id = id;
            this.isNotifiable = isNotifiable;
            propertiesBuilder = new PropertiesBuilder();
        }

        /// <summary>
        /// Each AddProperty overload wraps the value in a StatusValue of its declared type and
        /// returns this for chaining; the array overloads wrap the given array in a read-only view.
        /// </summary>
        public StatusNodeBuilder AddProperty(string name, bool? value)
        {
            propertiesBuilder.Add(name, new StatusValue<bool?>(value));
            return this;
        }

        public StatusNodeBuilder AddProperty(string name, decimal? value)
        {
            propertiesBuilder.Add(name, new StatusValue<decimal?>(value));
            return this;
        }

        public StatusNodeBuilder AddProperty(string name, string value)
        {
            propertiesBuilder.Add(name, new StatusValue<string>(value));
            return this;
        }

        public StatusNodeBuilder AddProperty(string name, decimal?[] values)
        {
            IReadOnlyList<decimal?> value = new ReadOnlyCollection<decimal?>(values);
            propertiesBuilder.Add(name, new StatusValue<IReadOnlyList<decimal?>>(value));
            return this;
        }

        public StatusNodeBuilder AddProperty(string name, string[] values)
        {
            IReadOnlyList<string> value = new ReadOnlyCollection<string>(values);
            propertiesBuilder.Add(name, new StatusValue<IReadOnlyList<string>>(value));
            return this;
        }

        public void SetLastSyncTime(long syncTime)
        {
            // Sync time only moves forward: at 100, a call with 90 is ignored and a call with 120
            // marks the node changed.
            if (syncTime > lastSyncTime)
            {
                lastSyncTime = syncTime;
                hasChanges = true;
            }
        }

        public abstract IStatusNode Build(bool triggerUpdateEvents);

        public virtual void TriggerUpdateEvents()
        {
            // A null published node means the node was removed, so NodeRemoved fires with a null
            // sender and the id.
            if (publishedNode == null)
                NodeRemoved?.Invoke(null, new NodeRemovedEventArgs(id));
        }

        public virtual bool HasChanges()
        {
            // A removed node reports changes only while a snapshot is still published, so the next
            // Build clears it and later ones do nothing.
            if (isRemoved)
                return publishedNode != null;
            return hasChanges || propertiesBuilder.HasChanges();
        }

        /// <summary>
        /// Setting true takes effect on the next Build, which drops the published node.
        /// </summary>
        public virtual void SetRemoved(bool isRemoved)
        {
            this.isRemoved = isRemoved;
        }
    }
}
