/*
 * Holds audio items for a view. AddItems wraps each path in a SkyAudio and appends it, and Clear
 * empties the list; both recompute IsEmpty from Items.Count.
 */
using System.Collections.Generic;

namespace local.media.viewmode
{
    public class AudioViewMode : IViewMode
    {
        public AudioViewMode()
            : base()
        {

        }

        public override void AddItems(IEnumerable<string> files)
        {
            // A null sequence returns early and leaves Items and IsEmpty unchanged.
            if (files == null) return;
            foreach (string f in files)
            {
                Items.Add(new SkyAudio(f));
            }
            IsEmpty = Items.Count == 0;
        }

        public override void Clear()
        {
            Items.Clear();
            IsEmpty = Items.Count == 0;
        }
    }

    public class SkyAudio : SkyMedia
    {
        public SkyAudio(string filepath)
            : base(filepath)
        {

        }
    }
}
