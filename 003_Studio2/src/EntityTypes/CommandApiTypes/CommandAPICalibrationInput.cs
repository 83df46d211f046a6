using System;

namespace EntityTypes.CommandApiTypes
{
    /// <summary>A calibration request (from the UI or the Command API): countdown, pose and what to leave out.</summary>
    public class CommandAPICalibrationInput : ICloneable
    {
        public int countdownDelay;
        public bool useCustomPose;
        public bool skipSuit;
        public bool skipGloves;
        public bool skipCoil;
        public bool skipCoil_Y;
        public bool AutoClearCalibrationState = true;
        public bool DoRootAlignmentToCoilSpace;

        public object Clone() => MemberwiseClone();
    }
}
