using System;
using System.Collections.Generic;

namespace PelleDor.Status
{
	/// <summary>
	/// Interface for map status elements that contain named properties
	/// </summary>
	public interface IStatusMap : IStatusNode
	{
		/// <summary>
		/// Read-only dictionary of status items by their names
		/// </summary>
		IReadOnlyDictionary<string, IStatusNode> Items { get; }

		/// <summary>
		/// Event triggered when map contents are modified
		/// </summary>
		event EventHandler<MapUpdatedEventArgs> MapUpdated;
	}
}
