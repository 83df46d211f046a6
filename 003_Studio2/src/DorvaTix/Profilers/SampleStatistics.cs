namespace DorvaTix.Profilers
{
    /// <summary>
    /// Count, minimum, maximum and average of the samples given to it.
    /// </summary>
    public class SampleStatistics
    {
        private double _sum;

        public int Count { get; private set; }
        public long Min { get; private set; }
        public long Max { get; private set; }
        public double Average => Count == 0 ? 0 : _sum / Count;

        public void Update(long sample)
        {
            Min = Count == 0 || sample < Min ? sample : Min;
            Max = Count == 0 || sample > Max ? sample : Max;
            _sum += sample;
            Count++;
        }
    }
}
