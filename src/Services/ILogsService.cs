namespace AlohaSatelliteListener.Services
{
	/// <summary>
	/// level is a plain string, so values outside the listed five still compile.
	/// </summary>
	internal interface ILogsService
	{
		/// <summary>
		/// Log something to the backend.
		/// </summary>
		/// <param name="level">One of DEBUG, INFO, WARN, ERROR, FATAL</param>
		/// <param name="content">The message to log.</param>
		void InsertLog(string level, string content);

		bool Enabled { get; set; }
		string BackendHost { get; set; }
		string Username { get; set; }
		string Password { get; set; }
	}
}
