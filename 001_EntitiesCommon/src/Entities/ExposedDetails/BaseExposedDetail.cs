using System;

namespace Entities.ExposedDetails
{
    /// <summary>One value of a component or action shown in the details panels, read and written by path.</summary>
    public abstract class BaseExposedDetail
    {
        protected BaseExposedDetail(string friendlyName, string path)
        {
            FriendlyName = friendlyName;
            this.path = path;
        }

        public string FriendlyName { get; }

        /// <summary>"&lt;owner guid&gt;/&lt;member&gt;": identifies the value for refreshes.</summary>
        public string path { get; }

        public abstract Type valueType { get; }

        public abstract bool IsReadOnly { get; }

        public abstract object GetValue();

        public abstract void SetValue(object value);
    }
}
