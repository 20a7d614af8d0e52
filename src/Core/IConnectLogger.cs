/*
 * Logging contract of the SDK; the caller hands in an implementation, which receives plain text
 * messages at debug and information level.
 */
namespace Melnovo.Connect.Sdk.Core
{
    public interface IConnectLogger
    {
        void LogDebug(string message);

        void LogInformation(string message);
    }
}
