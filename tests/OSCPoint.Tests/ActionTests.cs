/*
 * Sends OSC actions over UDP to the one add-in that AddInFixture started, then checks their
 * effects on the deck, the running show and its media player, the settings, and the fixture's
 * captured console lines and error log. The add-in handles messages on its own, so each check
 * either polls with Until or WaitFor, or comes after Sync, which returns once every earlier
 * message has been handled. A check that nothing changed must use Sync, since a poll for no change
 * could never end. The "AddIn" collection keeps these tests from running in parallel with each
 * other.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OSCPoint.Tests
{
    // each action of shared/JOBS.md, sent over UDP to the started add-in, and the checks that the actions make
    [Collection("AddIn")]
    public class ActionTests
    {
        private readonly AddInFixture addIn;
        private readonly Presentation deck;

        public ActionTests(AddInFixture addIn)
        {
            this.addIn = addIn;
            // xUnit creates a new instance for each test, so Reset runs before every test and each
            // test starts from the fresh deck that Reset returns.
            deck = addIn.Reset();
        }

        private SlideShowView Show => addIn.Application.SlideShowWindows[1].View;

        /// <summary>
        /// 0 stands for no show, so a wait for a slide number keeps polling until the show has
        /// started instead of failing on a missing window.
        /// </summary>
        private int CurrentSlide => addIn.Application.SlideShowWindows.Count == 0 ? 0 : Show.Slide.SlideIndex;

        /// <summary>
        /// Starts the show at the given slide and waits for the show to reach it, for up to Until's
        /// 100 polls of 50 ms.
        /// </summary>
        private void StartShow(int slide = 1)
        {
            addIn.Send("/oscpoint/slideshow/start", slide);
            addIn.Until(() => CurrentSlide == slide);
        }

        private void Expect(int slide, string address, params object[] args)
        {
            addIn.Send(address, args);
            addIn.Until(() => CurrentSlide == slide);
        }

        /// <summary>
        /// Slide 4 of the example deck is hidden, so next from 3 lands on 5, and previous from 5
        /// returns to 3.
        /// </summary>
        [Fact]
        public void NextAndPrevious()
        {
            StartShow();
            Expect(2, "/oscpoint/next");
            Expect(3, "/oscpoint/next");
            Expect(5, "/oscpoint/next");
            Expect(3, "/oscpoint/previous");
        }

        /// <summary>
        /// The deck has 6 slides, so 99 lands on 6 and -2 lands on 1. Going to slide 4 by number
        /// reaches it although it is hidden.
        /// </summary>
        [Fact]
        public void GotoSlideIsClampedToTheSlideCount()
        {
            StartShow();
            Expect(4, "/oscpoint/goto/slide", 4);
            Expect(6, "/oscpoint/goto/slide", 99);
            Expect(1, "/oscpoint/goto/slide", -2);
            Expect(6, "/oscpoint/goto/slide/last");
            Expect(1, "/oscpoint/goto/slide/first");
        }

        /// <summary>
        /// Sections start at slides 1, 3 and 5. The blob "  End \n" is trimmed to "End", which
        /// gives slide 5; an unknown name and a blank string then leave the show there.
        /// </summary>
        [Fact]
        public void GotoSectionTakesAStringOrTrimmedUtf8Blob()
        {
            StartShow();
            Expect(3, "/oscpoint/goto/section", "Main");
            Expect(5, "/oscpoint/goto/section", Encoding.UTF8.GetBytes("  End \n"));
            addIn.Send("/oscpoint/goto/section", "Nowhere");
            addIn.Send("/oscpoint/goto/section", "   ");
            addIn.Sync();
            Assert.Equal(5, CurrentSlide);
        }

        /// <summary>
        /// Hiding 99 is taken as the last slide, 6. Because messages are handled in order, the wait
        /// on slide 6 covers the two messages before it. With slides 2 and 6 hidden and slide 4
        /// shown, 4 of the 6 slides are visible, and the changes mark the deck unsaved.
        /// </summary>
        [Fact]
        public void HideAndUnhideSlides()
        {
            addIn.Send("/oscpoint/slide/hide", 2);
            addIn.Send("/oscpoint/slide/unhide", 4);
            addIn.Send("/oscpoint/slide/hide", 99);
            addIn.Until(() => deck.Slides[6].SlideShowTransition.Hidden == MsoTriState.msoTrue);
            Assert.Equal(MsoTriState.msoTrue, deck.Slides[2].SlideShowTransition.Hidden);
            Assert.Equal(MsoTriState.msoFalse, deck.Slides[4].SlideShowTransition.Hidden);
            Assert.Equal(MsoTriState.msoFalse, deck.Saved);

            addIn.Send("/oscpoint/feedbacks/refresh");
            addIn.WaitFor("/oscpoint/presentation/slides/count/visible", 4);
        }

        /// <summary>
        /// A start while a show runs is ignored, whether it names a slide or a section, so the show
        /// stays on 3. start/current starts at the slide selected in the normal view, here slide 2.
        /// </summary>
        [Fact]
        public void StartAndEndShows()
        {
            StartShow(3);
            addIn.Send("/oscpoint/slideshow/start", 5);
            addIn.Send("/oscpoint/slideshow/start/section", "End");
            addIn.Sync();
            Assert.Equal(3, CurrentSlide);
            addIn.Send("/oscpoint/slideshow/end");
            addIn.Until(() => addIn.Application.SlideShowWindows.Count == 0);

            addIn.Application.ActiveWindow.View.Slide = deck.Slides[2];
            Expect(2, "/oscpoint/slideshow/start/current");
            addIn.Send("/oscpoint/slideshow/end");
            Expect(5, "/oscpoint/slideshow/start/section", "End");
        }

        /// <summary>
        /// With no argument, black toggles the black screen; an argument of 1 sets a screen state
        /// and 0 clears it.
        /// </summary>
        [Fact]
        public void BlackAndWhiteScreensSetClearOrToggle()
        {
            StartShow();
            addIn.Send("/oscpoint/slideshow/black");
            addIn.Until(() => Show.State == PpSlideShowState.ppSlideShowBlackScreen);
            addIn.Send("/oscpoint/slideshow/black");
            addIn.Until(() => Show.State == PpSlideShowState.ppSlideShowRunning);
            addIn.Send("/oscpoint/slideshow/white", 1);
            addIn.Until(() => Show.State == PpSlideShowState.ppSlideShowWhiteScreen);
            addIn.Send("/oscpoint/slideshow/white", "0");
            addIn.Send("/oscpoint/slideshow/black", 1);
            addIn.Until(() => Show.State == PpSlideShowState.ppSlideShowBlackScreen);
            addIn.Send("/oscpoint/slideshow/black", 0);
            addIn.Until(() => Show.State == PpSlideShowState.ppSlideShowRunning);
        }

        /// <summary>
        /// Same pattern for the laser pointer: with no argument it toggles from off to on, 0 turns
        /// it off and 1 turns it on.
        /// </summary>
        [Fact]
        public void LaserPointerSetClearOrToggle()
        {
            StartShow();
            addIn.Send("/oscpoint/slideshow/laserpointer");
            addIn.Until(() => Show.LaserPointerEnabled);
            addIn.Send("/oscpoint/slideshow/laserpointer", 0);
            addIn.Until(() => !Show.LaserPointerEnabled);
            addIn.Send("/oscpoint/slideshow/laserpointer", 1);
            addIn.Until(() => Show.LaserPointerEnabled);
        }

        /// <summary>
        /// The file is deleted first so that only a new export can pass. Sync makes sure the action
        /// has run before the file is read, and the image must have the width and height sent, 64
        /// by 36.
        /// </summary>
        [Fact]
        public void SetWallpaperExportsTheSlideAtTheSizeAsked()
        {
            string wallpaper = Path.GetTempPath() + "wallpaper.jpg";
            File.Delete(wallpaper);
            StartShow();
            addIn.Send("/oscpoint/slideshow/setwallpaper", 64, 36);
            addIn.Sync();
            using (Image image = Image.FromFile(wallpaper))
            {
                Assert.Equal(new Size(64, 36), image.Size);
            }
            Assert.Empty(addIn.Errors.Logs);
        }

        /// <summary>
        /// The pause is confirmed twice: first by the state feedback "paused", then by the view's
        /// own state.
        /// </summary>
        [Fact]
        public void PauseAndResumeTheShow()
        {
            StartShow();
            addIn.Send("/oscpoint/slideshow/pause");
            addIn.WaitFor("/oscpoint/slideshow/state", "paused");
            Assert.Equal(PpSlideShowState.ppSlideShowPaused, Show.State);
            addIn.Send("/oscpoint/slideshow/resume");
            addIn.WaitFor("/oscpoint/slideshow/state", "running");
            Assert.Equal(PpSlideShowState.ppSlideShowRunning, Show.State);
        }

        /// <summary>
        /// playpause flips between playing and paused; stop leaves the player stopped.
        /// </summary>
        [Fact]
        public void MediaPlayPauseAndStop()
        {
            StartShow(3);
            Player player = Show.Player("Clip");
            addIn.Send("/oscpoint/media/play");
            addIn.Until(() => player.State == PpPlayerState.ppPlaying);
            addIn.Send("/oscpoint/media/pause");
            addIn.Until(() => player.State == PpPlayerState.ppPaused);
            addIn.Send("/oscpoint/media/playpause");
            addIn.Until(() => player.State == PpPlayerState.ppPlaying);
            addIn.Send("/oscpoint/media/playpause");
            addIn.Until(() => player.State == PpPlayerState.ppPaused);
            addIn.Send("/oscpoint/media/stop");
            addIn.Until(() => player.State == PpPlayerState.ppStopped);
        }

        /// <summary>
        /// Positions are relative to the clip's trimmed start of 1000 ms, so the bookmarks at 3000
        /// and 6000 appear as 2000 and 5000. Next from the start goes to the first bookmark, next
        /// again to the second, and previous goes back.
        /// </summary>
        [Fact]
        public void MediaBookmarks()
        {
            StartShow(3);
            Player player = Show.Player("Clip");
            addIn.Send("/oscpoint/media/goto/bookmark/next");
            addIn.Until(() => player.CurrentPosition == 2000);
            addIn.Send("/oscpoint/media/goto/bookmark/next");
            addIn.Until(() => player.CurrentPosition == 5000);
            addIn.Send("/oscpoint/media/goto/bookmark/previous");
            addIn.Until(() => player.CurrentPosition == 2000);
        }

        /// <summary>
        /// The trimmed clip runs from 1000 to 9000, so it is 8000 ms long. Traced: fromstart 4000
        /// gives 4000; beforeend 1000 gives 8000 - 1000 = 7000; forward 5000 gives 12000, clamped
        /// to 8000; back 2500 gives 5500; percent 25 (sent as a float) gives 0.25 × 8000 = 2000;
        /// back 9000 gives -7000, clamped to 0.
        /// </summary>
        [Fact]
        public void MediaPositionsAreClampedToTheTrimmedClip()
        {
            StartShow(3);
            Player player = Show.Player("Clip");
            addIn.Send("/oscpoint/media/goto/position/fromstart", 4000);
            addIn.Until(() => player.CurrentPosition == 4000);
            addIn.Send("/oscpoint/media/goto/position/beforeend", 1000);
            addIn.Until(() => player.CurrentPosition == 7000);
            addIn.Send("/oscpoint/media/goto/position/forward", 5000);
            addIn.Until(() => player.CurrentPosition == 8000);
            addIn.Send("/oscpoint/media/goto/position/back", 2500);
            addIn.Until(() => player.CurrentPosition == 5500);
            addIn.Send("/oscpoint/media/goto/position/percent", 25.0f);
            addIn.Until(() => player.CurrentPosition == 2000);
            addIn.Send("/oscpoint/media/goto/position/back", 9000);
            addIn.Until(() => player.CurrentPosition == 0);
        }

        [Fact]
        public void DisabledActionsAreIgnoredAndTheSettingIsSaved()
        {
            StartShow();
            addIn.Send("/oscpoint/actions/disable");
            addIn.Until(() => addIn.Lines("Ribbon: Enable actions off").Count == 1);
            // A new Settings instance loads its values afresh, so false here shows that the
            // setting was saved, not only changed in memory.
            Assert.False(new Properties.Settings().enableActions);

            // While actions are disabled, next is ignored. Sync's own /actions/enable is still
            // handled and turns actions back on, which is why the setting is true afterwards and
            // the second next works.
            addIn.Send("/oscpoint/next");
            addIn.Sync();
            Assert.Equal(1, CurrentSlide);
            Assert.True(Properties.Settings.Default.enableActions);
            Expect(2, "/oscpoint/next");
        }

        [Fact]
        public void DisabledFeedbacksSendNothing()
        {
            addIn.Send("/oscpoint/feedbacks/disable");
            addIn.Until(() => !Properties.Settings.Default.enableFeedbacks);
            addIn.Send("/oscpoint/feedbacks/refresh");
            // Sync can't show that no feedback is still on its way, so the sleep gives any
            // feedback time to arrive before checking that none came. After feedback is enabled
            // again, the deck's name is sent.
            addIn.Sync();
            System.Threading.Thread.Sleep(400);
            Assert.Empty(addIn.Received("/oscpoint/presentation/name"));

            addIn.Send("/oscpoint/feedbacks/enable");
            addIn.WaitFor("/oscpoint/presentation/name", "Deck.pptx");
        }

        /// <summary>
        /// Opening Second.pptx makes it the active presentation. The UTF-8 blob and the unknown
        /// name change nothing. " Deck.pptx " is trimmed and activates the deck, which brings a
        /// window_activate event and a new presentation JSON that starts with Deck.pptx's name.
        /// </summary>
        [Fact]
        public void ActivatePresentationByName()
        {
            Presentation second = Example.Program.OpenDeck(addIn.Application, "Second.pptx");
            addIn.Send("/oscpoint/presentations/activate", Encoding.UTF8.GetBytes("Deck.pptx"));
            addIn.Send("/oscpoint/presentations/activate", "Nowhere.pptx");
            addIn.Sync();
            Assert.Same(second, addIn.Application.ActivePresentation);

            addIn.Send("/oscpoint/presentations/activate", " Deck.pptx ");
            addIn.WaitFor("/oscpoint/v2/event", "window_activate", "Deck.pptx");
            Assert.Same(deck, addIn.Application.ActivePresentation);
            addIn.Until(() => addIn.Received("/oscpoint/v2/presentation").LastOrDefault()?.Arguments[0].ToString().StartsWith("{\"name\":\"Deck.pptx\"") == true);
        }

        /// <summary>
        /// No show is running here, so each action must do nothing: the host prints no slide show
        /// line and no error is logged.
        /// </summary>
        [Fact]
        public void ShowActionsNeedARunningShow()
        {
            foreach (string action in new[] { "next", "previous", "goto/slide/first", "goto/slide/last", "slideshow/end", "slideshow/black", "slideshow/white", "slideshow/laserpointer", "slideshow/setwallpaper", "slideshow/pause", "slideshow/resume", "media/play", "media/stop" })
            {
                addIn.Send("/oscpoint/" + action);
            }
            addIn.Send("/oscpoint/goto/slide", 2);
            addIn.Send("/oscpoint/goto/section", "Main");
            addIn.Sync();
            Assert.Empty(addIn.Lines("PowerPoint: slide show"));
            Assert.Empty(addIn.Errors.Logs);
        }

        /// <summary>
        /// Each message lacks an argument or sends one of a type the action doesn't take: a string
        /// for a slide number, a black flag or a position; a float for a slide to hide or the laser
        /// pointer; an int for a percent; a blank path. None may change the show, the deck, the
        /// player or the default path, or log an error.
        /// </summary>
        [Fact]
        public void MissingOrWrongArgumentsAreIgnored()
        {
            StartShow(3);
            addIn.Send("/oscpoint/goto/slide");
            addIn.Send("/oscpoint/goto/slide", "5");
            addIn.Send("/oscpoint/goto/section");
            addIn.Send("/oscpoint/slide/hide", 2.0f);
            addIn.Send("/oscpoint/slide/unhide");
            addIn.Send("/oscpoint/slideshow/black", "1");
            addIn.Send("/oscpoint/slideshow/laserpointer", 1.0f);
            addIn.Send("/oscpoint/media/goto/position/fromstart", "4000");
            addIn.Send("/oscpoint/media/goto/position/percent", 50);
            addIn.Send("/oscpoint/media/goto/position/forward");
            addIn.Send("/oscpoint/presentations/activate");
            addIn.Send("/oscpoint/files/setpath", " ");
            addIn.Sync();
            Assert.Equal(3, CurrentSlide);
            Assert.Equal(MsoTriState.msoFalse, deck.Slides[2].SlideShowTransition.Hidden);
            Assert.Equal(MsoTriState.msoTrue, deck.Slides[4].SlideShowTransition.Hidden);
            Assert.Equal(PpSlideShowState.ppSlideShowRunning, Show.State);
            Assert.False(Show.LaserPointerEnabled);
            Assert.Equal(0, Show.Player("Clip").CurrentPosition);
            Assert.Equal(@"\Desktop\oscpoint\", Properties.Settings.Default.path);
            Assert.Empty(addIn.Errors.Logs);
        }

        /// <summary>
        /// "/short" must log exactly one error, and the show can still start afterwards, which
        /// shows the listener kept handling messages.
        /// </summary>
        [Fact]
        public void AnActionThatFailsIsLoggedAndTheListenerGoesOn()
        {
            addIn.Send("/short");
            addIn.Sync();
            Assert.Single(addIn.Errors.Logs);
            StartShow();
        }

        /// <summary>
        /// Two helpers are called directly rather than through OSC. The named show must keep its
        /// name and the slide IDs in the order given, and HandleString's result for "Short" is
        /// compared with a fixed string.
        /// </summary>
        [Fact]
        public void HelpersWithNoCaller()
        {
            NamedSlideShow show = NamedSlideShowHelper.CreateNamedSlideShow(deck, "Short", new[] { 256, 258 });
            Assert.Equal("Short", show.Name);
            Assert.Equal(new[] { 256, 258 }, show.SlideIDs);
            Assert.Equal("PIES", StringHandler.HandleString("Short"));
        }
    }
}
