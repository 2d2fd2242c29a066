using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelleDor.Status
{
    /// <summary>
    /// A type for building property dictionaries.
    /// </summary>
    public class PropertiesBuilder
    {
        /// <summary>
        /// Mutable dictionary that is copied on the first write after a publish, so a published
        /// view never changes.
        /// </summary>
        private Dictionary<string, IStatusValue> properties;
        private IReadOnlyDictionary<string, IStatusValue> publishedProperties;
        private bool changedSincePublishing;

        /// <summary>
        /// Initializes a new Properties builder instance.
        /// </summary>
        public PropertiesBuilder() {
            properties = new Dictionary<string, IStatusValue>();
            // Starts as changed so the first Build publishes even when the dictionary is empty.
            changedSincePublishing = true;
        }

        /// <summary>
        /// Adds a named property to this builder.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="value">Value of the property.</param>
        public void Add(string name, IStatusValue value)
        {
            CopyBeforeChange();
            properties.Add(name, value);
        }

        /// <summary>
        /// Removes a property from this builder, if present.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public void Remove(string name) {
            CopyBeforeChange();
            properties.Remove(name);
        }

        /// <summary>
        /// Determines whether this builder has any changes since the last publish event.
        /// </summary>
        /// <returns>True if it has any changes since the last publishing, false otherwise.</returns>
        public bool HasChanges() {
            return changedSincePublishing;
        }

        // We publish an immutable dictionary without copying, as a publish starts a new change tracking cycle
        private void CopyBeforeChange() {
            if (!changedSincePublishing) {
                properties = new Dictionary<string, IStatusValue>(properties);
                changedSincePublishing = true;
            }
        }


        /// <summary>
        /// Publishes the built dictionary.
        /// </summary>
        /// <returns>The read only dictionary with the properties.</returns>
        public IReadOnlyDictionary<string, IStatusValue> Build() {
            // Returns the same instance on every call until the next change, so callers can
            // compare by reference.
            if (!changedSincePublishing) {
                return publishedProperties;
            }

            changedSincePublishing = false;
            return publishedProperties = new ReadOnlyDictionary<string, IStatusValue>(properties);
        }
    }
}
