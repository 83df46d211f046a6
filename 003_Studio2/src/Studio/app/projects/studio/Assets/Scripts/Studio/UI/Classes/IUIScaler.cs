/*
 * Supplies a single float UI scale factor through GetScaleFactor.
 */
namespace Studio.Scripts.Jalvorix.UI
{
    public interface IUIScaler
    {
        float GetScaleFactor();
    }
}
