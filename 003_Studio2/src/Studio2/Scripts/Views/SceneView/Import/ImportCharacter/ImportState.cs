/*
 * Character import states; Default is 0 and therefore the default value.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter
{
    public enum ImportState
    {
        Default,
        Importing,
        Failed
    }
}
