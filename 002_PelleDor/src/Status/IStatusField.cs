using System;

namespace PelleDor.Status
{
	/// <summary>
	/// Interface for field status elements that hold a single value
	/// </summary>
	public interface IStatusField : IStatusNode
	{
		/// <summary>
		/// Reference to the field's status value
		/// </summary>
		IStatusValue Value { get; }

		/// <summary>
		/// Event triggered when the field value changes
		/// </summary>
		event EventHandler<FieldUpdatedEventArgs> FieldUpdated;
	}
}
