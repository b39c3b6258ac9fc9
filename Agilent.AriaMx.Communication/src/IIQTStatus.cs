/*
 * Read-only IQT status flags covering abort kinds, starting quality, ramp timeout and progress,
 * unload result, file transfer or error, and tube matching.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IIQTStatus
    {
        bool ForceAbort { get; }
        bool NormalAbort { get; }
        bool GoodStarting { get; }
        bool BadStarting { get; }
		bool PartiallyGood { get; }
        bool RampTimeout { get; }
        bool UnloadSuccess { get; }
        bool UnloadFailure { get; }
        bool RampingProgress { get; }
        bool FileTransfer { get; }
        bool FileError { get; }
        bool TubeMatched { get; }
    }
}
