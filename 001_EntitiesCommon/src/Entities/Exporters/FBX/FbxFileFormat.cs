/*
 * FBX encodings an export can write: binary or ASCII text.
 */
namespace Entities.Exporters.FBX
{
    public enum FbxFileFormat
    {
        Binary,
        Ascii
    }
}
