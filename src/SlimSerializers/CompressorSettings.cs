/*
 * Holds the compressor choice and level as one immutable pair, with a shared default instance.
 */
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class CompressorSettings
{
    #region ДАННЫЕ

    public readonly StateSnapshotCompressorType CompressorType;
    public readonly int CompressorLevel; 

    /// <summary>
    /// A single static instance is shared by all callers. It is safe to share because both fields
    /// are readonly.
    /// </summary>
    public static readonly CompressorSettings Default = new(
        StateSnapshotCompressorType.BZip2, 9);
    #endregion

    #region КОНСТРУКТОРЫ

    public CompressorSettings(
        StateSnapshotCompressorType compressorType, 
        int compressorLevel)
    {
        CompressorType = compressorType;
        CompressorLevel = compressorLevel;
    }
    #endregion
}
