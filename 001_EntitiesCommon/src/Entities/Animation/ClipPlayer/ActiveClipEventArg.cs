/*
 * Event data carrying one clip player, which is a single clip or a group of clips.
 */
using System;

namespace Entities.Animation.ClipPlayer
{
    public class ActiveClipEventArg : EventArgs
    {
        public ActiveClipEventArg(IClipPlayer clips)
        {
            this.clips = clips;
        }

        public IClipPlayer clips { get; }
    }
}
