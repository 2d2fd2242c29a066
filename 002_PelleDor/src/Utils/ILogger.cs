namespace PelleDor.Utils
{
	/// <summary>
	/// Logger interface
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// verbose
		/// </summary>
		/// <param name="tag">tag</param>
		/// <param name="message">message</param>
		void V(string tag, string message);


	}


}
