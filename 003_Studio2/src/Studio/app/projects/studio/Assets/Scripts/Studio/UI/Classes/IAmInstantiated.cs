/*
 * Callbacks a type implements to be notified on instantiation and on destruction.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public interface IAmInstantiated
    {
        void OnInstantiate();
        void OnDestroyed();
    }
}
