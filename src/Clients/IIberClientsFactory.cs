using Interop.AlohaFOHLib;

namespace AlohaSatelliteListener.Clients
{
	/// <summary>
	/// Hands out the host's COM API objects.
	/// </summary>
	internal interface IIberClientsFactory
	{
		T IberFuncs<T>() where T : class, IIberFuncs;
		IIberDepot IberDepot();
	}
}
