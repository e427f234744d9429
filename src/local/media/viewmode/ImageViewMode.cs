/*
 * Holds image items for a view, wrapping each added path in a SkyImage. AddItems and Clear keep
 * IsEmpty in step with Items.Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace local.media.viewmode
{
    public class ImageViewMode : IViewMode
    {
        public ImageViewMode()
            : base()
        {

        }

        public override void AddItems(IEnumerable<string> files)
        {
            // Null or empty input returns early, leaving IsEmpty as it was. Count() may enumerate
            // the sequence once before the loop enumerates it again.
            if (files == null || files.Count() == 0) return;
            foreach (string f in files)
            {
                Items.Add(new SkyImage(f));
            }
            IsEmpty = Items.Count == 0;
        }

        public override void Clear()
        {
            Items.Clear();
            IsEmpty = Items.Count == 0;
        }
    }
}
