/*
 * Typed layer over IViewGeneric: exposes a T value and an InitializeData overload taking T.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public interface IViewGeneric<T> : IViewGeneric
    {
        T    value { get; }
        void InitializeData(T setup);
    }

}
