namespace Entities.Abstractions.Generics
{
    /// <summary>
    /// An event list that can be changed without knowing its item type.
    /// </summary>
    public interface IEventList : IReadOnlyEventList
    {
        void Insert(int index, object value);
        void RemoveAt(int index);
        void MoveObject(int previousIndex, int nextIndex);
        void Clear();
    }
}
