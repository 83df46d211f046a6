/*
 * Pairs a component or live action with the details built for it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Entities.ExposedDetails.RootContainers
{
    /// <summary>The exposed values of one component or live action.</summary>
    public class ExposedComponent
    {
        public ExposedComponent(object component, List<BaseExposedDetail> exposedDetails)
        {
            this.component = component;
            this.exposedDetails = exposedDetails;
        }

        public object component { get; }

        public List<BaseExposedDetail> exposedDetails { get; }

        /// <summary>
        /// Returns the first detail of type T with exactly that name, or null. A detail of another
        /// type with the same name is passed over.
        /// </summary>
        public T FindDetailByFriendlyName<T>(string friendlyName) where T : BaseExposedDetail =>
            exposedDetails.OfType<T>().FirstOrDefault(d => d.FriendlyName == friendlyName);
    }
}
