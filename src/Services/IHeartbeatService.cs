using System.Xml.Serialization;

namespace AlohaSatelliteListener.Services
{
    /// <summary>
    /// Unlike the logs, messages and payments services, this one has no Enabled flag.
    /// </summary>
    internal interface IHeartbeatService
    {
		/// <summary>
		/// Send a heartbeat to the endpoint.
		/// </summary>
		/// <param name="retries">Number of times to retry.</param>
		/// <returns>True on success, false if it failed; check logs for more information on why it failed.</returns>
		bool Heartbeat(int retries);
        
		string BackendHost { get; set; }
		string Username { get; set; }
		string Password { get; set; }
    }
}
