using System;

namespace EntitiesExporters.Importers.FBX
{
    /// <summary>FBX import settings kept in the player prefs (no option is read yet).</summary>
    [Serializable]
    public class FbxImporterOptions
    {
    }
}
