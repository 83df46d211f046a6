namespace EntitiesUserFunctions.Interfaces
{
    /// <summary>A user edit of the scene that can be undone and redone.</summary>
    public interface ICommand
    {
        void Execute();

        void Undo();
    }
}
