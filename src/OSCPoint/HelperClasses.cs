/*
 * MediaInfo holds the media found on the current slide and its last read playback state, filled
 * and cleared by MediaFeedbacks; PresentationData holds a state string that starts as edit.
 */
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using NLog;
using Newtonsoft.Json;

namespace OSCPoint
{
    public class MediaInfo
    {
        public long MediaStartPoint;
        public long MediaEndPoint;

        public long MediaDuration;
        public long MediaDurationTrimmed;

        public long MediaCurrentPosition;
        public PpPlayerState MediaState;

        public bool HasMedia;
        public Player MediaPlayer;

        public Shape MediaShape;
        public MediaFormat MediaFormat;
    }

    public class PresentationData
    {
        public string state = "edit";
    }
}
