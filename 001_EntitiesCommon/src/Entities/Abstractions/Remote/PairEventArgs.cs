/*
 * Carries the data of a pairing change: the device name and its paired state, both fixed when the
 * args are made.
 */
using System;

namespace Entities.Abstractions.Remote
{
    public class PairEventArgs : EventArgs
    {
        public string DeviceName { get; }
        public bool IsPaired { get; }

        public PairEventArgs(string deviceName, bool isPaired)
        {
            DeviceName = deviceName;
            IsPaired = isPaired;
        }
    }
}
