/*
 * Contract for setting a snapping flag and reading its current value back.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public interface IControlSnapping
    {
        void SetSnapping(bool value);
        bool GetSnapping();
    }
}
