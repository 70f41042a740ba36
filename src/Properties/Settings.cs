/*
 * Declares an internal sealed Settings class that has no members.
 */
namespace AlohaSatelliteListener.Properties
{
    internal sealed class Settings
    {
    }
}
