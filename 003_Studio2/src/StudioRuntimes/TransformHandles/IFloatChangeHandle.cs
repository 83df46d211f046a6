namespace StudioRuntimes.TransformHandles
{
    /// <summary>A value being dragged: continuous updates show at once, the commit makes one undoable step.</summary>
    public interface IFloatChangeHandle
    {
        float GetCurrentValue();

        void UpdateContinuous(float value);

        void Commit();
    }
}
