namespace Entities.Connection
{
    /// <summary>A property change received from another session of a shared scene: the property's path and new value.</summary>
    public class SerializedPropertyChange
    {
        private readonly PropertyChangeObjectType _changeType;

        public SerializedPropertyChange(PropertyChangeObjectType changeType, string path, string serializedValue)
        {
            _changeType = changeType;
            this.path = path;
            this.serializedValue = serializedValue;
        }

        public string path { get; }

        public string serializedValue { get; }

        public PropertyChangeObjectType GetChangeType() => _changeType;
    }
}
