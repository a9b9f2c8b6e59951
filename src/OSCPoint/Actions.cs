/*
 * Turns each incoming OSC message into a PowerPoint operation. The method keeps everything after
 * the first nine characters of the address as the action key, logs it, and stops unless actions
 * are enabled or the key is "/actions/enable". A first switch handles file-list and refresh
 * actions that need no open presentation. After a check that at least one presentation is open, a
 * second switch covers navigation, slide visibility, slideshow state, embedded media, settings
 * toggles, activation and closing. Slide numbers are clamped by _sanitiseSlideNumber, and media
 * commands act on the shared MediaFeedbacks.CurrentMediaInfo and set
 * MediaFeedbacks.sendMediaUpdates afterwards.
 */
using System;
using System.Diagnostics;
using Microsoft.Office.Interop.PowerPoint;
using System.IO;

namespace OSCPoint
{
    public static class Actions
    {
        public static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Clamps a requested 1-based slide number into the range 1..totalSlides by raising it to
        /// at least 1 and then capping it at the slide count. With 10 slides, 0 gives 1, 12 gives
        /// 10 and 5 stays 5. The cap is applied last, so a totalSlides of 0 returns 0.
        /// </summary>
        static int _sanitiseSlideNumber(int slideNumber, int totalSlides)
        {
            int sanitised = Math.Max(1, slideNumber);

            sanitised = Math.Min(totalSlides, sanitised);

            return sanitised;

        }

        /// <summary>
        /// Every case checks its own preconditions and returns early when they fail, so a malformed
        /// or badly timed message does nothing. Neither switch has a default branch, so an unknown
        /// action key also does nothing.
        /// </summary>
        public static void DoAction(SharpOSC.OscMessage msg)
        {

            // The key that remains, such as "/next" or "/media/play", is compared exactly,
            // including case, against the case labels below.
            string action = msg.Address.Substring(9);

            // Holds the string form of the first argument for the cases that take text: a file
            // path, a section name or a file name.
            string actionValue = "";

            Debug.Print(".a");

            Logger.Debug("Action: " + action);

            // Only a numeric first argument is logged here. String arguments are logged later by
            // the cases that parse them.
            if (msg.Arguments.Count > 0 && (msg.Arguments[0] is int || msg.Arguments [0] is float))
            {
                Logger.Debug("Argument: " + msg.Arguments[0]?.ToString());
            }

            // The enable action is exempt from this gate, so a disabled add-in can still be
            // switched back on over OSC.
            if (Properties.Settings.Default.enableActions == false && action != "/actions/enable")
            {
                Logger.Debug("Enable actions is false - aborting action");
                return;
            }

            // The actions in this switch run whether or not a presentation is open. A return
            // inside it ends the whole method, and the second switch is then never reached.
            switch (action)
            {

                // 
                // File actions
                //
                case "/files/open":

                    // A missing argument or an empty parsed string ends the action without opening
                    // anything.
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // The argument goes through Utf8Helper, so whatever form it arrives in, the
                    // later empty-string check works on a plain string.
                    actionValue = Utf8Helper.ParseOSCArgument(msg.Arguments[0]);

                    if (actionValue == "")
                    {
                        return;
                    }

                    FileActions.OpenFile(actionValue);

                    break;

                case "/files/setpath":

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    actionValue = Utf8Helper.ParseOSCArgument(msg.Arguments[0]);

                    if (actionValue == "")
                    {
                        return;
                    }

                    // The file feedbacks are refreshed right after the path changes, so clients
                    // see the listing for the new path without asking for it separately.
                    FileActions.SetPath(actionValue);

                    FileFeedbacks.RefreshFileFeedbacks();

                    break;

                case "/files/list":

                    FileFeedbacks.RefreshFileFeedbacks();

                    break;

                // 
                // Meta actions
                // 
                case "/feedbacks/refresh":

                    // This is the first half of the refresh. These feedbacks are sent even when no
                    // presentation is open.
                    FileFeedbacks.RefreshFileFeedbacks();

                    StateFeedbacks.UpdatePresentationsFeedback();
                    StateFeedbacks.UpdatePresentationFeedback();
                    StateFeedbacks.UpdateV1Feedbacks();

                    // refresh is a special case: with an open presentation
                    // the slideshow and media feedbacks are refreshed below too

                    break;
            }

            // All cases from here on reach PowerPoint through this application object.
            var app = Globals.ThisAddIn.Application;

            // Every case in the second switch reads the active presentation, so the method stops
            // here when none is open. As a result, the settings toggles further down also need an
            // open presentation.
            if (app.Presentations.Count == 0)
            {
                Debug.Print("There's no active presentation.");
                return;
            }

            // Captured once and reused by the visibility, slideshow-state and media cases. Several
            // navigation cases read app.ActivePresentation again instead.
            Presentation activePresentation = app.ActivePresentation;

            // Switch sections share one scope, so variables declared in one case, such as
            // totalSlides, sectionProperties, sswd and currentState, are reassigned without a type
            // in later cases.
            switch (action)
            {

                // 
                // Navigation
                // 

                case "/next":

                    // only go to next slide if we're actually in a slideshow
                    if (app.SlideShowWindows.Count > 0)
                    {
                        Logger.Debug("Next triggered by OSC");
                        // Office collections are 1-based, so index 1 is the first running
                        // slideshow window.
                        app.SlideShowWindows[1].View.Next();
                    }

                    break;

                case "/previous":

                    // only go to previous slide if we're actually in a slideshow
                    if (app.SlideShowWindows.Count > 0)
                    {
                        Logger.Debug("Previous triggered by OSC");
                        app.SlideShowWindows[1].View.Previous();
                    }
                    break;

                case "/goto/slide":

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // Only an int argument is accepted, so a float such as 3.0 or a string "3" is
                    // ignored.
                    if (!(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    if (app.SlideShowWindows.Count > 0)
                    {

                        Logger.Debug("Goto slide " + msg.Arguments[0].ToString() + " triggered by OSC");

                        var slideCount = app.ActivePresentation.Slides.Count;
                        // The number is clamped before use: in a 20-slide deck, 0 becomes 1 and 99
                        // becomes 20.
                        var requestedSlideNumber = _sanitiseSlideNumber((int)msg.Arguments[0], slideCount);

                        // msoTrue is passed as the second, reset argument of GotoSlide.
                        app.SlideShowWindows[1].View.GotoSlide(requestedSlideNumber, Microsoft.Office.Core.MsoTriState.msoTrue);

                    }

                    break;

                case "/goto/slide/first":

                    // only if we're actually in a slideshow
                    if(app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    Logger.Debug("Goto first slide triggered by OSC");

                    app.SlideShowWindows[1].View.GotoSlide(1, Microsoft.Office.Core.MsoTriState.msoTrue);

                    break;

                case "/goto/slide/last":
               
                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    Logger.Debug("Goto last slide triggered by OSC");

                    // Slide numbers are 1-based, so the slide count is also the number of the last
                    // slide.
                    int lastSlide = app.ActivePresentation.Slides.Count;

                    app.SlideShowWindows[1].View.GotoSlide(lastSlide, Microsoft.Office.Core.MsoTriState.msoTrue);
 
                    break;

                case "/goto/section":

                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    actionValue = Utf8Helper.ParseOSCArgument(msg.Arguments[0]);

                    if (actionValue == "")
                    {
                        return;
                    }

                    // Sections are searched in order by exact, case-sensitive name. The first
                    // match wins, a later section with the same name is never reached, and no
                    // match leaves the show where it is.
                    SectionProperties sectionProperties = app.ActivePresentation.SectionProperties;

                    Logger.Debug("Goto section " + actionValue + " triggered by OSC");

                    for (int i = 1; i <= sectionProperties.Count; i++)
                    {

                        string currentSectionName = sectionProperties.Name(i);

                        if (currentSectionName == actionValue)
                        {
                            var firstSlideInSection = sectionProperties.FirstSlide(i);
                            Logger.Debug("Matching section found - first slide in section is #" + firstSlideInSection.ToString());
                            app.SlideShowWindows[1].View.GotoSlide(firstSlideInSection, Microsoft.Office.Core.MsoTriState.msoTrue);
                            // This break only leaves the for loop. The break that follows it ends
                            // the case.
                            break;
                        }
                    }

                    break;

                // 
                // Slide Visibility
                // 

                case "/slide/hide":

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    if (!(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // The number is clamped, so an out-of-range request hides the first or the
                    // last slide rather than failing.
                    int totalSlides = app.ActivePresentation.Slides.Count;

                    int slideNumber = _sanitiseSlideNumber((int)msg.Arguments[0], totalSlides);

                    Logger.Debug("Hiding slide " + slideNumber.ToString());

                    // Marks the slide hidden in its slideshow transition settings. The slideshow
                    // state is not touched, so this works in both edit and show mode.
                    activePresentation.Slides[slideNumber].SlideShowTransition.Hidden = Microsoft.Office.Core.MsoTriState.msoTrue;

                    break;

                case "/slide/unhide":

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    if (!(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // Reuses totalSlides and slideNumber declared in the hide case, which share
                    // this switch's scope.
                    totalSlides = app.ActivePresentation.Slides.Count;

                    slideNumber = _sanitiseSlideNumber((int)msg.Arguments[0], totalSlides);

                    Logger.Debug("Unhiding slide " + slideNumber.ToString());

                    activePresentation.Slides[slideNumber].SlideShowTransition.Hidden = Microsoft.Office.Core.MsoTriState.msoFalse;

                    break;

                // 
                // SlideShow actions
                // 
                case "/slideshow/start":

                    // only start if we're not in a slideshow
                    if (app.SlideShowWindows.Count > 0)
                    {
                        return;
                    }

                    // The default when no int argument is sent. A non-int argument is ignored
                    // rather than rejected.
                    int startSlide = 1;

                    // if we're including a start slide, collect and sanitise
                    if (msg.Arguments.Count > 0 && msg.Arguments[0] is int)
                    {
                        // Example with a 5-slide deck: 7 becomes 5 and -3 becomes 1.
                        startSlide = (int)msg.Arguments[0];
                        startSlide = _sanitiseSlideNumber(startSlide, activePresentation.Slides.Count);
                    }

                    // Run starts the show using the presentation's own slideshow settings and
                    // returns the new window, which the jump below uses.
                    SlideShowWindow sswd = activePresentation.SlideShowSettings.Run();

                    // if we've got a non-standard start slide, then skip to it
                    if (startSlide != 1)
                    {
                        Logger.Debug("Jumping to slide " + startSlide.ToString());
                        sswd.View.GotoSlide(startSlide, Microsoft.Office.Core.MsoTriState.msoTrue);
                    }

                    break;

                case "/slideshow/end":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    app.SlideShowWindows[1].View.Exit();
                    break;

                case "/slideshow/start/current":

                    // only if we're not in a slideshow
                    if (app.SlideShowWindows.Count > 0)
                    {
                        return;
                    }

                    // Reads the slide shown in the active editing window. The null check means
                    // nothing starts when that view has no current slide.
                    Slide activeSlide = app.ActiveWindow.View.Slide;
                    
                    if (activeSlide != null)
                    {

                        Logger.Debug("Current slide is " + activeSlide.SlideNumber.ToString());

                        SlideShowWindow sswc = activePresentation.SlideShowSettings.Run();
                        // The show is started first and then moved to the slide that was being
                        // edited.
                        sswc.View.GotoSlide(activeSlide.SlideNumber, Microsoft.Office.Core.MsoTriState.msoTrue);
                    }

                    break;

                case "/slideshow/start/section":

                    // Here the argument check comes before the slideshow check. Either failure
                    // simply ends the action.
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we're not in a slideshow
                    if (app.SlideShowWindows.Count > 0)
                    {
                        return;
                    }

                    actionValue = Utf8Helper.ParseOSCArgument(msg.Arguments[0]);

                    if (actionValue == "")
                    {
                        return;
                    }

                    // Same exact-name section search as in "/goto/section", but the show is only
                    // started once a match is found, so an unknown name starts no show.
                    sectionProperties = app.ActivePresentation.SectionProperties;

                    Logger.Debug("Start slideshow at section " + actionValue + " triggered by OSC");

                    for (int i = 1; i <= sectionProperties.Count; i++)
                    {

                        string currentSectionName = sectionProperties.Name(i);

                        if (currentSectionName == actionValue)
                        {
                            var firstSlideInSection = sectionProperties.FirstSlide(i);
                            Logger.Debug("Matching section found - first slide in section is #" + firstSlideInSection.ToString());

                            // Reuses the sswd variable declared in the "/slideshow/start" case.
                            sswd = activePresentation.SlideShowSettings.Run();

                            sswd.View.GotoSlide(firstSlideInSection, Microsoft.Office.Core.MsoTriState.msoTrue);

                            break;
                        }
                    }

                    break;

                //
                // OSCPoint actions
                //

                // SlideShow: Toggle/explicit control of black screen

                case "/slideshow/black":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }
                    // With no argument the black screen toggles. With an int argument it is set
                    // explicitly. Any other argument type does nothing.
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    PpSlideShowState currentState = activePresentation.SlideShowWindow.View.State;
                    // Black is the default target. The branches below switch it to running where
                    // needed.
                    PpSlideShowState nextState = PpSlideShowState.ppSlideShowBlackScreen;

                    if (msg.Arguments.Count == 0)
                    {
                        // Toggle rule: a black screen returns to running, and any other state,
                        // white included, goes to black.
                        if (currentState == PpSlideShowState.ppSlideShowBlackScreen)
                        {
                            nextState = PpSlideShowState.ppSlideShowRunning;
                        }
                    }
                    else
                    {
                        // Explicit rule: 0 means running and any other integer means black, so 1
                        // and -5 both blacken the screen.
                        Int32.TryParse(msg.Arguments[0].ToString(), out int black);
                        if (black == 0)
                        {
                            nextState = PpSlideShowState.ppSlideShowRunning;
                        }
                    }

                    // The state is written through the presentation's SlideShowWindow rather than
                    // the application's first slideshow window.
                    activePresentation.SlideShowWindow.View.State = nextState;

                    break;

                // SlideShow: Toggle/explicit control of white screen

                case "/slideshow/white":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // Reuses currentState and nextState from the black-screen case. The logic is
                    // the same with white as the target.
                    currentState = activePresentation.SlideShowWindow.View.State;
                    nextState = PpSlideShowState.ppSlideShowWhiteScreen;

                    if (msg.Arguments.Count == 0)
                    {
                        if (currentState == PpSlideShowState.ppSlideShowWhiteScreen)
                        {
                            nextState = PpSlideShowState.ppSlideShowRunning;
                        }
                    }
                    else
                    {
                        // 0 returns the show to running. Any other integer makes the screen white.
                        Int32.TryParse(msg.Arguments[0].ToString(), out int white);
                        if (white == 0)
                        {
                            nextState = PpSlideShowState.ppSlideShowRunning;
                        }
                    }

                    activePresentation.SlideShowWindow.View.State = nextState;

                    break;

                case "/slideshow/laserpointer":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // Defaults to on. The toggle or the explicit value below decides the final
                    // state.
                    bool nextLaserPointerState = true;

                    if (msg.Arguments.Count == 0)
                    {
                        // LaserPointerEnabled is reached through dynamic, so the property is
                        // resolved at run time and not through the interop type.
                        nextLaserPointerState = !((dynamic)activePresentation).SlideShowWindow.View.LaserPointerEnabled;
                    }
                    else
                    {

                        // An explicit 0 turns the pointer off. Any other integer leaves it on.
                        Int32.TryParse(msg.Arguments[0].ToString(), out int laser);

                        if (laser == 0)
                        {
                            nextLaserPointerState = false;
                        }

                    }

                    ((dynamic)activePresentation).SlideShowWindow.View.LaserPointerEnabled = nextLaserPointerState;

                    break;

                case "/slideshow/setwallpaper":


                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // fallback for when slide detail is not available
                    int r_width = 1920;

                    // Width and height are read separately from arguments 0 and 1. A single
                    // argument of 1280 gives 1280 by 1080, and a non-int argument keeps its
                    // default.
                    if (msg.Arguments.Count > 0 && msg.Arguments[0] is int)
                    {
                        r_width = (int)msg.Arguments[0];
                    }

                    int r_height = 1080;

                    if (msg.Arguments.Count > 1 && msg.Arguments[1] is int)
                    {
                        r_height = (int)msg.Arguments[1];
                    }

                    // capture the current slide
                    Slide runningSlide = app.ActivePresentation.SlideShowWindow.View.Slide;

                    // Reads the slide now shown in the running show.
                    if (runningSlide == null)
                    {
                        // no open slide...
                        return;
                    }

                    // export the the current slide at the right dimensions
                    string wallpaperPath = Path.GetTempPath();
                    // Path.GetTempPath returns a path ending in a directory separator, so plain
                    // concatenation forms a valid file path. The same file name is overwritten on
                    // every call.
                    string wallpaperFile = wallpaperPath + "wallpaper.jpg";
                    Logger.Info("Exporting slide to " + wallpaperFile);

                    // Exports the slide as a JPEG at the requested pixel size. The exported file
                    // is then handed to Wallpaper.Set.
                    runningSlide.Export(wallpaperFile,"jpg", r_width, r_height);

                    // set as wallpaper
                    Wallpaper.Set(wallpaperFile);

                    break;


                // SlideShow: Pause

                case "/slideshow/pause":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // Pauses the show and stores "paused" in the add-in's shared presentation
                    // data. That value is set before UpdateV1Feedbacks runs, so it is already in
                    // place for the feedback update.
                    activePresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowPaused;

                    Globals.ThisAddIn.presentationData.state = "paused";

                    StateFeedbacks.UpdateV1Feedbacks();

                    break;

                // SlideShow: Resume

                case "/slideshow/resume":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    activePresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;

                    // Mirrors the pause case: the view goes back to running and the stored state
                    // becomes "running" before the feedbacks are updated.
                    Globals.ThisAddIn.presentationData.state = "running";

                    StateFeedbacks.UpdateV1Feedbacks();

                    break;

                // Embedded media controls

                // Audio/Video: Play

                case "/media/play":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // The guard above has already returned when there is no media, so this block
                    // always runs when it is reached. MediaPlayer is not checked for null here as
                    // it is in the other media cases.
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia)
                    {
                        MediaFeedbacks.CurrentMediaInfo.MediaPlayer.Play();
                        // Each media command sets this flag afterwards so that MediaFeedbacks
                        // resumes sending media updates.
                        MediaFeedbacks.sendMediaUpdates = true;
                    }

                    break;

                // Audio/Video: Pause

                case "/media/pause":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.Pause();
                    MediaFeedbacks.sendMediaUpdates = true;

                    break;

                // Audio/Video: PlayPause Toggle

                case "/media/playpause":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // Toggle rule: a player that is playing is paused, and any other state, such
                    // as paused or stopped, starts playback.
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer.State == PpPlayerState.ppPlaying)
                    {
                        MediaFeedbacks.CurrentMediaInfo.MediaPlayer.Pause();
                    }
                    else
                    {
                        MediaFeedbacks.CurrentMediaInfo.MediaPlayer.Play();
                    }

                    MediaFeedbacks.sendMediaUpdates = true;

                    break;

                //Audio/Video: Stop
                case "/media/stop":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // Stops the current media.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.Stop();

                    MediaFeedbacks.sendMediaUpdates = true;

                    break;

                // Audio/Video: Go to Next Bookmark
                case "/media/goto/bookmark/next":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // Here the player null check comes before the HasMedia check, the reverse of
                    // the play and pause cases. Either failure ends the action.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.GoToNextBookmark();

                    MediaFeedbacks.sendMediaUpdates = true;

                    break;

                // Audio/Video: Go to Previous Bookmark
                case "/media/goto/bookmark/previous":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // Moves to the previous bookmark of the current media.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.GoToPreviousBookmark();

                    MediaFeedbacks.sendMediaUpdates = true;

                    break;

                // Goto Media Position: From Start (s)
                case "/media/goto/position/fromstart":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've we have an argument
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we've got integer argument
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // integer argument = target position in seconds

                    int targetPositionFromStart = (int)msg.Arguments[0];

                    // sanity checks
                    targetPositionFromStart = Math.Max(0, targetPositionFromStart);
                    // The position is clamped to 0..MediaDurationTrimmed, truncated to int. With a
                    // duration of 60.7, a request of 90 becomes 60 and -5 becomes 0.
                    targetPositionFromStart = Math.Min((int)MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed, targetPositionFromStart);

                    Logger.Debug("FromStart requested position: " + targetPositionFromStart);

                    // Writes the clamped value straight to the player's CurrentPosition.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition = targetPositionFromStart;

                    break;

                // Goto Media Position: From End (s)
                case "/media/goto/position/beforeend":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've we have an argument
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we've got integer argument
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // integer argument = target position in seconds

                    int targetPositionFromEnd = (int)msg.Arguments[0];

                    // reverse the direction
                    targetPositionFromEnd = (int)MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed - targetPositionFromEnd;

                    // sanity checks
                    targetPositionFromEnd = Math.Max(0, targetPositionFromEnd);
                    // The argument counts back from the trimmed end. With a duration of 60, 10
                    // gives 50, 100 gives -40 and then 0, and -5 gives 65 and then 60.
                    targetPositionFromEnd = Math.Min((int)MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed, targetPositionFromEnd);

                    Logger.Debug("BeforeEnd requested position: " + targetPositionFromEnd);

                    // Writes the clamped position back to the player.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition = targetPositionFromEnd;

                    break;

                // Goto Media Position: Forward +(s)
                case "/media/goto/position/forward":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've we have an argument
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we've got integer argument
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // + positive integer argument
                    int targetPositionForward = (int)msg.Arguments[0];

                    // add current position to position gives forward position
                    targetPositionForward = MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition + targetPositionForward;

                    // sanity checks
                    targetPositionForward = Math.Max(0, targetPositionForward);
                    // Adds the argument to the player's current position and then clamps the
                    // result. With the player at 30, 45 requested and a duration of 60, 75 becomes
                    // 60. A negative argument moves backwards.
                    targetPositionForward = Math.Min((int)MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed, targetPositionForward);

                    Logger.Debug("Forward requested position: " + targetPositionForward);

                    // Writes the clamped position back to the player.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition = targetPositionForward;

                    break;

                // Goto Media Position: Back -(s)
                case "/media/goto/position/back":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've we have an argument
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we've got integer argument
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is int))
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // - positive integer argument

                    int targetPositionBack = (int)msg.Arguments[0];

                    // take from current position to position gives position back by
                    targetPositionBack = MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition - targetPositionBack;

                    // sanity checks
                    targetPositionBack = Math.Max(0, targetPositionBack);
                    // Subtracts the argument from the current position and then clamps the result.
                    // With the player at 30 and 45 requested, -15 becomes 0.
                    targetPositionBack = Math.Min((int)MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed, targetPositionBack);

                    Logger.Debug("Back requested position: " + targetPositionBack);

                    // Writes the clamped position back to the player.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition = targetPositionBack;

                    break;

                // Goto Media - Absolute Position as Percent (%)
                case "/media/goto/position/percent":

                    // only if we're actually in a slideshow
                    if (app.SlideShowWindows.Count == 0)
                    {
                        return;
                    }

                    // only if we've we have an argument
                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // only if we've got an argument of the correct type
                    if (msg.Arguments.Count > 0 && !(msg.Arguments[0] is float))
                    {
                        return;
                    }

                    // only if we've got media
                    if (MediaFeedbacks.CurrentMediaInfo.HasMedia == false)
                    {
                        return;
                    }

                    // only if we've got a Media Player object available
                    if (MediaFeedbacks.CurrentMediaInfo.MediaPlayer == null)
                    {
                        return;
                    }

                    // percentage argument

                    float targetPositionPercent = (float)msg.Arguments[0];

                    // sanity checks percentage
                    targetPositionPercent = Math.Max(0.0f, targetPositionPercent);
                    // Only a float argument is accepted, so an int such as 50 is ignored. The
                    // percentage is clamped to 0..100 before use.
                    targetPositionPercent = Math.Min(100.0f, targetPositionPercent);

                    // calculate absolute target position (s) from percentage
                    float mediaDuration = MediaFeedbacks.CurrentMediaInfo.MediaDurationTrimmed;
                    // The fraction of the trimmed duration is truncated by the int cast. 25
                    // percent of 80 gives 20, and 33.3 percent of 10 gives 3.33, which becomes 3.
                    float absoluteTarget = mediaDuration * (targetPositionPercent / 100);
                    int targetPositionPercentSeconds = (int) absoluteTarget;

                    Logger.Debug("Percent requested position: " + targetPositionPercentSeconds);

                    // Writes the computed position to the player.
                    MediaFeedbacks.CurrentMediaInfo.MediaPlayer.CurrentPosition = targetPositionPercentSeconds;

                    break;

                // Meta: Refresh Feedback
                case "/feedbacks/refresh":

                    // This is the second half of the refresh, reached only when the first switch
                    // matched the same key and a presentation is open. It also resends the V1 and
                    // media feedbacks.
                    StateFeedbacks.UpdateV1Feedbacks();
                    MediaFeedbacks.SendMediaOsc();

                    break;

                // Meta: Enable Actions
                case "/actions/enable":

                    // The flag is saved to user settings right away so it survives a restart.
                    // Invalidating the ribbon makes its controls query their state again.
                    Properties.Settings.Default.enableActions = true;
                    Properties.Settings.Default.Save();
                    Globals.ThisAddIn.ribbonUI.Invalidate();

                    break;

                // Meta: Disable Actions
                case "/actions/disable":

                    // After this, every action except "/actions/enable" is stopped by the gate at
                    // the top of the method.
                    Properties.Settings.Default.enableActions = false;
                    Properties.Settings.Default.Save();
                    Globals.ThisAddIn.ribbonUI.Invalidate();

                    break;

                // Meta: Enable Feedbacks
                case "/feedbacks/enable":

                    Properties.Settings.Default.enableFeedbacks = true;
                    Properties.Settings.Default.Save();

                    // Invalidating the ribbon makes its controls query their state again, so they
                    // reflect the new setting.
                    Globals.ThisAddIn.ribbonUI.Invalidate();

                    // update it all also
                    StateFeedbacks.UpdateV1Feedbacks();
                    // Current state and media feedbacks are pushed immediately, so clients do not
                    // wait for the next change to see them.
                    MediaFeedbacks.SendMediaOsc();

                    break;

                // Meta: Disable Feedbacks
                case "/feedbacks/disable":

                    Properties.Settings.Default.enableFeedbacks = false;
                    Properties.Settings.Default.Save();

                    // Only the setting and the ribbon change here. No further feedback is sent.
                    Globals.ThisAddIn.ribbonUI.Invalidate();

                    break;

                // Presentation: Activate - By Match
                case "/presentations/activate":

                    if (msg.Arguments.Count == 0)
                    {
                        return;
                    }

                    // Only a string argument is accepted. It is trimmed of surrounding whitespace
                    // and passed as-is, without going through Utf8Helper.
                    if (!(msg.Arguments[0] is string))
                    {
                        return;
                    }

                    // Hands the trimmed string to FileActions.ActivateFile, which receives it
                    // unchanged.
                    FileActions.ActivateFile(msg.Arguments[0].ToString().Trim());

                    break;

                // 
                // File actions
                //

                case "/files/close":
                // All three close actions share one body. The action key itself is passed to
                // CloseFile, which receives which variant was requested.
                case "/files/close/save":
                case "/files/close/force":

                    // Defaults to the active presentation's name. A non-empty first argument
                    // replaces it, and an empty one keeps the default.
                    string fileName = app.ActivePresentation.Name;

                    if (msg.Arguments.Count > 0)
                    {

                        actionValue = Utf8Helper.ParseOSCArgument(msg.Arguments[0]);

                        if (actionValue != "")
                        {
                            fileName = actionValue;
                        }

                    }

                    // The chosen file name and the full action key are both passed on to
                    // FileActions.CloseFile.
                    FileActions.CloseFile(fileName, action);

                    break;
            }

        }

    }
}
