/*
 * Exposes a readable and writable integer State for toggle-like elements.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public interface IToggleState
    {
        int State { get; set; }
    }
}
