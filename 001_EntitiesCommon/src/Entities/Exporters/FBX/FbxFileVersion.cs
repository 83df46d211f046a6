/*
 * FBX file versions, newest first; FBXExporterHelper gives their header numbers.
 */
namespace Entities.Exporters.FBX
{
    public enum FbxFileVersion
    {
        FBX202000,
        FBX201900,
        FBX201800,
        FBX201600,
        FBX201400
    }
}
