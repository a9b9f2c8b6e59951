/*
 * Tracks the audio or video on the current slide show slide and reports its state to OSC
 * receivers. SetMediaInfo is called with a slide to record its media shape and player; a 200 ms
 * timer then polls that player and queues state, duration, position and remaining time into the
 * OSC bundle. While media plays a report is queued every tick; otherwise one report is queued and
 * updates then stop. SetMediaInfo and the timer handler are both synchronized on the class, so a
 * slide change never interleaves with a poll.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using Microsoft.Office.Core;
using System.Diagnostics;
using System.Timers;
using Newtonsoft.Json;
using NLog;
using SharpOSC;

namespace OSCPoint
{
    static public class MediaFeedbacks
    {
        private static Timer MediaFeedbackTimer;

        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static MediaInfo CurrentMediaInfo = new MediaInfo();

        /// <summary>
        /// True means the next poll queues a report; the timer clears it once a non-playing state
        /// has been reported.
        /// </summary>
        public static bool sendMediaUpdates = true;
        /// <summary>
        /// Makes SendMediaOsc queue messages even when updates are off; it is cleared after one
        /// send.
        /// </summary>
        public static bool ForceMessage = false;
        /// <summary>
        /// Marks that the empty media state has already been reported, so a slide without media
        /// reports once rather than on every tick.
        /// </summary>
        public static bool IsReset = false;


        /// <summary>
        /// Must run before any polling happens; timer ticks arrive on thread pool threads, which is
        /// why the handlers lock.
        /// </summary>
        public static void SetTimers()
        {
            MediaFeedbackTimer = new Timer(200);
            MediaFeedbackTimer.Elapsed += SendMediaFeedback;
            MediaFeedbackTimer.AutoReset = true;
            MediaFeedbackTimer.Enabled = true;
        }

        // the timer reads the media info while a slide change sets it: one at a time
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetMediaInfo(Slide Sld)
        {
            Boolean hasMedia = false;

            // Clears the previous slide's media first, so a slide without media leaves nothing of
            // it behind.
            ResetMediaData();

            foreach (Shape shape in Sld.Shapes)
            {
                // Each media shape overwrites the fields, so with several media shapes the last
                // one in Shapes order is tracked.
                if (shape.Type == MsoShapeType.msoMedia)
                {
                    hasMedia = true;
                    CurrentMediaInfo.HasMedia = true;
                    CurrentMediaInfo.MediaShape = shape;
                    CurrentMediaInfo.MediaFormat = shape.MediaFormat;
                    CurrentMediaInfo.MediaDuration = shape.MediaFormat.Length;
                    // Trimmed duration is end point minus start point, e.g. a trim from 2000 to
                    // 9000 gives 7000.
                    CurrentMediaInfo.MediaDurationTrimmed = shape.MediaFormat.EndPoint - shape.MediaFormat.StartPoint;

                    CurrentMediaInfo.MediaStartPoint = shape.MediaFormat.StartPoint;
                    CurrentMediaInfo.MediaEndPoint = shape.MediaFormat.EndPoint;

                    // set the player object
                    CurrentMediaInfo.MediaPlayer = ((dynamic)Sld.Parent).SlideShowWindow.View.Player(
                        CurrentMediaInfo.MediaShape.Name);


                    Logger.Debug("Found media on slide " + Sld.SlideNumber + " in shape " + shape.Name + " (duration: " + CurrentMediaInfo.MediaDuration + "ms)");


                }

            }

            // check media and send messages
            if (!hasMedia)
            {
                Logger.Debug("No media found on slide " + Sld.SlideNumber);
                // Clearing IsReset makes the next tick queue one forced empty report.
                IsReset = false;
            }
            
            // Ensures the first poll after a slide change reports even when the media is not
            // playing.
            sendMediaUpdates = true;


        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void SendMediaFeedback(Object source, ElapsedEventArgs e)
        {
            // No media: the cleared state is queued once with force, and later ticks do nothing
            // until IsReset is cleared again.
            if (CurrentMediaInfo.HasMedia == false)
            {
                if (IsReset == false)
                {
                    Logger.Debug("Resetting media data");
                    ResetMediaData();
                    ForceMessage = true;
                    IsReset = true;
                    SendMediaOsc();
                }

                return;
            }

            // Media was found but no player: data is cleared and nothing is queued, and since
            // HasMedia is now false later ticks take the branch above.
            if (CurrentMediaInfo.MediaPlayer == null) 
            {
                Logger.Debug("mediaPlayer is null - resetting media data");
                ResetMediaData();
                return;
            }

            IsReset = false;

            try       // might not be necessary, but added because Bug on PP2016 - potential divide by zero crash (always in PP2016)
            {
                // If either read throws, the previous state and position stay in place and are
                // reported again.
                CurrentMediaInfo.MediaState = CurrentMediaInfo.MediaPlayer.State;
                CurrentMediaInfo.MediaCurrentPosition = CurrentMediaInfo.MediaPlayer.CurrentPosition;
            }
            catch (Exception)
            {
            }

            Debug.Print("Media state: " + CurrentMediaInfo.MediaState + " @ " + CurrentMediaInfo.MediaCurrentPosition + "/" + CurrentMediaInfo.MediaDuration);
            // Playing reports on every tick; any other state reports once, then stays silent until
            // playback resumes or SetMediaInfo runs.
            switch (CurrentMediaInfo.MediaState)
            {
                case PpPlayerState.ppPlaying:
                    if (sendMediaUpdates == false)
                    {
                        Logger.Debug("Media playing - starting media updates every 200ms");
                    }
                    sendMediaUpdates = true;
                    SendMediaOsc();
                    break;
                default:
                    if (sendMediaUpdates == true)
                    {
                        Logger.Debug("Media not playing - sending single media update");
                        SendMediaOsc();
                        sendMediaUpdates = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Zeroes every field and sets the state to stopped, which SendMediaOsc reports as stopped.
        /// </summary>
        public static void ResetMediaData()
        {
            CurrentMediaInfo.HasMedia = false;
            CurrentMediaInfo.MediaShape = null;
            CurrentMediaInfo.MediaFormat = null;
            CurrentMediaInfo.MediaDuration = 0;
            CurrentMediaInfo.MediaDurationTrimmed = 0;
            CurrentMediaInfo.MediaPlayer = null;
            CurrentMediaInfo.MediaCurrentPosition = 0;
            CurrentMediaInfo.MediaStartPoint = 0;
            CurrentMediaInfo.MediaEndPoint = 0;
            CurrentMediaInfo.MediaState = PpPlayerState.ppStopped;

        }

        public static void SendMediaOsc()
        {
            // Remaining is end minus position minus start, clamped at zero below; e.g. start 1000,
            // end 11000, position 4000 gives 6000.
            int mediaRemaining = (int)CurrentMediaInfo.MediaEndPoint - (int)CurrentMediaInfo.MediaCurrentPosition - (int)CurrentMediaInfo.MediaStartPoint;
            int mediaPosition = (int)CurrentMediaInfo.MediaCurrentPosition;
            int mediaDurationTrimmed = (int)CurrentMediaInfo.MediaEndPoint - (int)CurrentMediaInfo.MediaStartPoint;
            string mediaState = CurrentMediaInfo.MediaState.ToString().Substring(2).ToLower(); // remove 'pp' prefix from state, convert to lowercase

            mediaRemaining = Math.Max(0, mediaRemaining);

            if (mediaState != "playing")
            {
                Logger.Debug("Media feedback: " + mediaState + " @ " + mediaPosition + "/" + CurrentMediaInfo.MediaDuration);
            }

            // Messages are only queued here; OscController sends them on its own tick, and a newer
            // report for an address replaces an unsent one.
            if (sendMediaUpdates | ForceMessage)
            {
                Debug.Print("Adding media OSC messages to bundle");
                if (ForceMessage)
                {
                    Logger.Debug("by force");
                }
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/state", mediaState));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/duration", (int)CurrentMediaInfo.MediaDuration));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/durationtrimmed", mediaDurationTrimmed));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/position", mediaPosition));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/remaining", mediaRemaining));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/startpoint", (int)CurrentMediaInfo.MediaStartPoint));
                OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/media/endpoint", (int)CurrentMediaInfo.MediaEndPoint));
                ForceMessage = false;
            }
        }
    }
}
