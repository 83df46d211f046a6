using EntityTypes;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>A key of a curve shown in the graph view, known by its time on the curve.</summary>
    public class GraphKey
    {
        public TimeLong time { get; internal set; }

        public GraphKey(TimeLong time)
        {
            this.time = time;
        }
    }
}
