using System.Linq;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Entities.Abstractions.Generics;

public partial class StudioUIManagerConfig
{
    /// <summary>The live-streaming targets the studio forwards to, kept in the player prefs.</summary>
    public EventList<LiveStreamingItem> liveForwardItems => StudioRuntimeUnity.playerPrefs.liveForwardItems;

    /// <summary>Where a target's frames go: "ip:port" of each included connection, or that it has none.</summary>
    public string GetTextForLiveStreamingItem(LiveStreamingItem item)
    {
        string[] targets = item.liveStreamingConnectionItems.Where(x => x.isIncluded).Select(x => $"{x.ip}:{x.port}").ToArray();
        return targets.Length == 0 ? "No connections" : string.Join(", ", targets);
    }
}
