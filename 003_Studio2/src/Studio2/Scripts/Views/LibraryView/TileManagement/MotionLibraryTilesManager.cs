using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.LibraryView.TileManagement
{
    /// <summary>Shows one tile per motion library asset of its data source (search results, team library), from its tile prefab.</summary>
    public class MotionLibraryTilesManager : ObjectGenericInstancer
    {
    }
}
