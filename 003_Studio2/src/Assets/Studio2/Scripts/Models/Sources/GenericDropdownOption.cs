namespace Assets.Studio2.Scripts.Models.Sources
{
    /// <summary>
    /// One option of a dropdown: its shown name, the id of what it stands for, whether it is locked (shown but
    /// not available on the user's plan) and a text shown after the name.
    /// </summary>
    public class GenericDropdownOption
    {
        public string Name { get; }
        public string ObjectId { get; }
        public bool IsLocked { get; }
        public string Suffix { get; }

        public GenericDropdownOption(string name, string objectId = null, bool isLocked = false, string suffix = null)
        {
            Name = name;
            ObjectId = objectId;
            IsLocked = isLocked;
            Suffix = suffix;
        }

        public bool IsSameOption(GenericDropdownOption other)
        {
            return other != null && (ObjectId != null || other.ObjectId != null ? ObjectId == other.ObjectId : Name == other.Name);
        }
    }
}
