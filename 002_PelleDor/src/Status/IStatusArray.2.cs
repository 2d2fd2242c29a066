using System;
using System.Collections.Generic;

namespace PelleDor.Status
{
	/// <summary>
	/// Interface for array status elements that contain indexed items
	/// </summary>
	public interface IStatusArray : IStatusNode
	{
		/// <summary>
		/// Read-only collection of array items indexed by position
		/// </summary>
		IReadOnlyList<IStatusNode> Items { get; }

		/// <summary>
		/// Event triggered when array contents are modified
		/// </summary>
		event EventHandler<ArrayChangedEventArgs> ArrayUpdated;
	}
}
