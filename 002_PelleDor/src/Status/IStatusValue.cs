using System;

namespace PelleDor.Status
{
	/// <summary>
	/// Base interface for status values
	/// </summary>
	public interface IStatusValue
	{
		/// <summary>
		/// Type of the stored value
		/// </summary>
		Type ValueType { get; }

		/// <summary>
		/// Raw value object
		/// </summary>
		object Value { get; }
	}

	/// <summary>
	/// Generic interface for status values with strong typing
	/// </summary>
	/// <typeparam name="T">The value type</typeparam>
	public interface IStatusValue<T> : IStatusValue
	{
		/// <summary>
		/// Typed access to the stored value
		/// </summary>
		new T Value { get; }
	}
}
