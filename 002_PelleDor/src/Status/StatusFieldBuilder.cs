/*
 * Builds immutable status field snapshots that each hold one value of type T. SetValue marks the
 * builder changed, and Build returns the cached snapshot until something changes, then publishes a
 * new StatusField. Events are kept on the builder and each snapshot forwards its subscriptions
 * there, so a handler added through any snapshot also hears about later ones.
 */
using System;
using System.Collections.Generic;

namespace PelleDor.Status
{
    using EventHandler = EventHandler<FieldUpdatedEventArgs>;

    public class StatusFieldBuilder<T> : StatusNodeBuilder
    {
        private T value;

        private event EventHandler ValuesUpdated;

        public StatusFieldBuilder(string id, bool? isNotifiable)
            : base(id, isNotifiable)
        {
        }

        public StatusFieldBuilder<T> SetValue(T value)
        {
            this.value = value;
            this.hasChanges = true;
            return this;
        }

        public override IStatusNode Build(bool triggerUpdateEvents)
        {
            // Once the builder is removed, the first Build drops the published field and may raise
            // NodeRemoved; later calls return null with no event.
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
            if (!HasChanges() && publishedNode != null)
                return publishedNode;
            // The flag is cleared before the snapshot is made, so a later SetValue marks the
            // builder changed again.
            hasChanges = false;
            publishedNode = new StatusField(this, id, value, isNotifiable, lastSyncTime, propertiesBuilder.Build());
            if (triggerUpdateEvents)
                TriggerUpdateEvents();
            return publishedNode;
        }

        /// <summary>
        /// The base raises NodeRemoved when nothing is published; otherwise ValuesUpdated fires
        /// with the current snapshot as sender.
        /// </summary>
        public override void TriggerUpdateEvents()
        {
            base.TriggerUpdateEvents();
            if (publishedNode != null)
                ValuesUpdated?.Invoke(publishedNode, new FieldUpdatedEventArgs(publishedNode as IStatusField));
        }

        private class StatusField : IStatusField
        {
            private readonly StatusFieldBuilder<T> builder;

            public string Id { get; }

            public bool? IsNotifiable { get; }

            public long? LastSyncTime { get; }

            public IStatusValue Value { get; }

            public IReadOnlyDictionary<string, IStatusValue> Properties { get; }

            public event EventHandler<FieldUpdatedEventArgs> FieldUpdated { add { builder.ValuesUpdated += value; } remove { builder.ValuesUpdated -= value; } }
            public event EventHandler<NodeRemovedEventArgs> NodeRemoved { add { builder.NodeRemoved += value; } remove { builder.NodeRemoved -= value; } }

            /// <summary>
            /// Wraps the value given at build time in a StatusValue, so later SetValue calls do not
            /// change this snapshot.
            /// </summary>
            public StatusField(StatusFieldBuilder<T> builder, string id, T value, bool? isNotifiable, long lastSyncTime, IReadOnlyDictionary<string, IStatusValue> properties)
            {
                this.builder = builder;
                Id = id;
                Value = new StatusValue<T>(value);
                Properties = properties;
                IsNotifiable = isNotifiable;
                LastSyncTime = lastSyncTime;
            }
        }
    }
}
