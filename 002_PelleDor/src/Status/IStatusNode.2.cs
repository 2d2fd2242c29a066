using System;
using System.Collections.Generic;

namespace PelleDor.Status
{
	/// <summary>
	/// Base interface for all status elements in the printer
	/// </summary>
	public interface IStatusNode
	{
		/// <summary>
		/// Unique identifier for this status element
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Indicates whether automatic notifications are enabled
		/// </summary>
		bool? IsNotifiable { get; }

		/// <summary>
		/// Timestamp of the last status update
		/// </summary>
		long? LastSyncTime { get; }

		/// <summary>
		/// Read-only dictionary of status properties
		/// </summary>
		IReadOnlyDictionary<string, IStatusValue> Properties { get; }

		/// <summary>
		/// Event triggered when this node is removed
		/// </summary>
		event EventHandler<NodeRemovedEventArgs> NodeRemoved;
	}
}
