/*
 * Event data that carries a glove's new Coil Pro availability, fixed when the event is raised.
 */
using System;

namespace Entities.Animation.Actions.LiveActions
{
    public class SmartglovesCoilProAvailableEventArg : EventArgs
    {
        public SmartglovesCoilProAvailableEventArg(bool isCoilProAvailable)
        {
            IsCoilProAvailable = isCoilProAvailable;
        }

        public bool IsCoilProAvailable { get; }
    }
}
