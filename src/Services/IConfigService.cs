/*
 * Returns read-only agent settings, while the enabled flag, backend host and credentials stay
 * settable.
 */
namespace AlohaSatelliteListener.Services
{
	internal interface IConfigService
	{
		IAgentConfig GetConfiguration();

		bool Enabled { get; set; }
		string BackendHost { get; set; }
		string Username { get; set; }
		string Password { get; set; }
	}
}
