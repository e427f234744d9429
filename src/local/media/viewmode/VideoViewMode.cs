/*
 * Holds video items for a view. AddItems wraps each path in a SkyVideo and appends it, and Clear
 * empties the list; both recompute IsEmpty from Items.Count.
 */
using System.Collections.Generic;

namespace local.media.viewmode
{
    public class VideoViewMode : IViewMode
    {
        public VideoViewMode()
            : base()
        {

        }

        public override void AddItems(IEnumerable<string> files)
        {
            // A null sequence returns early and leaves Items and IsEmpty unchanged.
            if (files == null) return;
            foreach (string f in files)
            {
                Items.Add(new SkyVideo(f));
            }
            IsEmpty = Items.Count == 0;
        }

        public override void Clear()
        {
            Items.Clear();
            IsEmpty = Items.Count == 0;
        }
    }

    public class SkyVideo : SkyMedia
    {
        public SkyVideo(string filepath)
            : base(filepath)
        {

        }
    }
}
