namespace PelleDor.Status
{
	/// <summary>
	/// Types of changes that can occur in an array status element
	/// </summary>
	public enum ArrayChangeType
	{
		/// <summary>
		/// Items were added to the array
		/// </summary>
		ADDED,

		/// <summary>
		/// Items were removed from the array
		/// </summary>
		REMOVED
	}
}
