/*
 * Access control's state: unknown, initializing, initialized, or connection failed.
 */
namespace LanvaVo.Services
{
    public enum AccessControlState
    {
        Unknown,
        Initializing,
        Initialized,
        ConnectionError
    }
}
