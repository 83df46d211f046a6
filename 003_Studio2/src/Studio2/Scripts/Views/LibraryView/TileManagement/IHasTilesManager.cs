namespace Studio2.Scripts.Views.LibraryView.TileManagement
{
    /// <summary>A library view that shows its assets as tiles through a tiles manager.</summary>
    public interface IHasTilesManager
    {
        MotionLibraryTilesManager GetTilesManager();
    }
}
