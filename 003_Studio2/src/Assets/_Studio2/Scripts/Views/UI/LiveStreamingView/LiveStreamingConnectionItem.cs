/*
 * Serializable settings for one live streaming destination: address, port, data format and two
 * flags. The constructor falls back to the loopback address when no IP is given.
 * CreateDefaultItemFor starts from the constructor defaults and switches only two targets to the
 * v4 LZ4 format.
 */
using System;
using System.Net;
using Studio.LiveStreamFrames.Structs;
using StudioRuntimes.LiveStreaming;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    [Serializable]
    public class LiveStreamingConnectionItem
    {
        public bool isIncluded;
        public bool isCustomItem;
        public string ip;
        public int port;
        public LiveStreamingDataFormat dataFormat;
        
        public LiveStreamingConnectionItem(
            string ip = null, 
            int port = 14043, 
            LiveStreamingDataFormat dataFormat = LiveStreamingDataFormat.JalvorixJSON3WithLz4)
        {
            this.ip = ip ?? IPAddress.Loopback.ToString();
            this.port = port;
            this.dataFormat = dataFormat;
        }

        public static LiveStreamingConnectionItem CreateDefaultItemFor(LiveStreamingTarget target)
        {
            var item = new LiveStreamingConnectionItem();

            // Every other target keeps the constructor's default format.
            switch (target)
            {
                case LiveStreamingTarget.BVHSocketBroadcaster:
                case LiveStreamingTarget.DiGicoDigitalMixingConsoles:
                    item.dataFormat = LiveStreamingDataFormat.JalvorixJSON4WithLz4;
                    break;
            }

            return item;
        }
    }
}
