/*
 * Checks what the add-in sends on its own: the startup event, events and media feedback during a
 * show, the state feedbacks after a refresh, and the effect of a ribbon click. WaitFor removes the
 * message it finds and the earlier messages to the same address. As a result, waits in a row on
 * one address also check the order in which the values arrived.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using SharpOSC;
using Xunit;

namespace OSCPoint.Tests
{
    // start-up, the events and the feedbacks of a show, the state feedbacks and the ribbon
    [Collection("AddIn")]
    public class AddInTests
    {
        private readonly AddInFixture addIn;
        private readonly Presentation deck;

        public AddInTests(AddInFixture addIn)
        {
            this.addIn = addIn;
            deck = addIn.Reset();
        }

        [Fact]
        public void StartupSendsTheVersion()
        {
            // The fixture captured the startup event once, when it started the add-in; the event's
            // second argument is the assembly's version string.
            Assert.Equal(Assembly.GetAssembly(typeof(ThisAddIn)).GetName().Version.ToString(), addIn.StartupEvent.Arguments[1]);
        }

        [Fact]
        public void ShowSendsEventsPreviewAndMediaFeedback()
        {
            addIn.Send("/oscpoint/slideshow/start");
            // The begin event carries the deck's name both as a string and as UTF-8 bytes,
            // followed by 1 for a show started with no slide given.
            OscMessage begin = addIn.WaitFor("/oscpoint/v2/event", "slideshow_begin", "Deck.pptx");
            Assert.Equal(Encoding.UTF8.GetBytes("Deck.pptx"), begin.Arguments[2]);
            Assert.Equal(1, begin.Arguments[3]);
            addIn.WaitFor("/oscpoint/slideshow/media/state", "stopped");

            addIn.Send("/oscpoint/goto/slide", 3);
            // Going to slide 3 gives an event with exactly these four arguments. Slide 3 holds the
            // clip, so its media values follow: length 10000, trimmed length 9000 - 1000 = 8000,
            // and 8000 remaining from position 0.
            Assert.Equal(new object[] { "slideshow_next_slide", 3, 0, 0 }, addIn.WaitFor("/oscpoint/v2/event", "slideshow_next_slide", 3).Arguments);
            addIn.WaitFor("/oscpoint/slideshow/media/duration", 10000);
            addIn.WaitFor("/oscpoint/slideshow/media/durationtrimmed", 8000);
            addIn.WaitFor("/oscpoint/slideshow/media/startpoint", 1000);
            addIn.WaitFor("/oscpoint/slideshow/media/endpoint", 9000);
            addIn.WaitFor("/oscpoint/slideshow/media/remaining", 8000);
            // The preview arrives as a Base64 string and must decode to a 72 by 40 image.
            byte[] preview = Convert.FromBase64String((string)addIn.WaitFor("/oscpoint/slide/current/preview").Arguments[0]);
            using (Image image = Image.FromStream(new MemoryStream(preview)))
            {
                Assert.Equal(new Size(72, 40), image.Size);
            }

            // while playing, the position goes out every 200 ms
            addIn.Send("/oscpoint/media/play");
            addIn.WaitFor("/oscpoint/slideshow/media/state", "playing");
            // More than two positive positions need about three ticks of 200 ms, well within
            // Until's 5 seconds.
            addIn.Until(() => addIn.Received("/oscpoint/slideshow/media/position").Count(message => (int)message.Arguments[0] > 0) > 2);
        }

        [Fact]
        public void EndOfShowSendsTheEventAndEditState()
        {
            addIn.Send("/oscpoint/slideshow/start");
            addIn.WaitFor("/oscpoint/slideshow/state", "running");
            addIn.Send("/oscpoint/slideshow/end");
            addIn.WaitFor("/oscpoint/v2/event", "slideshow_end", "Deck.pptx");
            addIn.WaitFor("/oscpoint/slideshow/state", "edit");
        }

        [Fact]
        public void OpenAndCloseSendEvents()
        {
            Presentation second = Example.Program.OpenDeck(addIn.Application, "Second.pptx");
            addIn.WaitFor("/oscpoint/v2/event", "presentation_open", "Second.pptx");
            second.Close();
            addIn.WaitFor("/oscpoint/v2/event", "presentation_close", "Second.pptx");
        }

        [Fact]
        public void RefreshDescribesEveryOpenPresentation()
        {
            // Second.pptx is listed after Deck.pptx and is the active one. "Main" covers slides 3
            // and 4, so its lastSlide is 3 + 2 - 1 = 4. The new deck is unchanged, hence saved,
            // and no show is running, so no currentslide message goes out. 5 of its 6 slides count
            // as visible because slide 4 is hidden.
            Example.Program.OpenDeck(addIn.Application, "Second.pptx");
            addIn.Send("/oscpoint/feedbacks/refresh");

            JArray presentations = JArray.Parse((string)addIn.WaitFor("/oscpoint/v2/presentations").Arguments[0]);
            Assert.Equal(new[] { "Deck.pptx", "Second.pptx" }, presentations.Select(p => (string)p["name"]));
            Assert.Equal(new[] { false, true }, presentations.Select(p => (bool)p["active"]));
            JToken main = presentations[0]["sections"][1];
            Assert.Equal(("Main", 3, 4, 2), ((string)main["name"], (int)main["firstSlide"], (int)main["lastSlide"], (int)main["slideCount"]));
            Assert.Equal(deck.SectionProperties.SectionID(2), (string)main["id"]);

            JObject active = JObject.Parse((string)addIn.WaitFor("/oscpoint/v2/presentation").Arguments[0]);
            Assert.Equal(("Second.pptx", Directory.GetCurrentDirectory(), 6, true, false), ((string)active["name"], (string)active["path"], (int)active["slideCount"], (bool)active["saved"], (bool)active["slideshow"]));

            addIn.WaitFor("/oscpoint/presentation/name", "Second.pptx");
            addIn.WaitFor("/oscpoint/presentation/slides/count", 6);
            addIn.WaitFor("/oscpoint/presentation/slides/count/visible", 5);
            addIn.WaitFor("/oscpoint/slideshow/state", "edit");
            Assert.Empty(addIn.Received("/oscpoint/slideshow/currentslide"));
        }

        [Fact]
        public void WithNoPresentationTheActiveOneIsBlank()
        {
            // With every deck closed, the list is empty and the active presentation is the blank
            // one, with its unset fields at their defaults and sections null.
            deck.Close();
            addIn.Send("/oscpoint/feedbacks/refresh");
            addIn.WaitFor("/oscpoint/v2/presentations", "[]");
            addIn.WaitFor("/oscpoint/v2/presentation", "{\"name\":\"\",\"path\":\"\",\"slideCount\":0,\"saved\":false,\"active\":false,\"slideshow\":false,\"sections\":null}");
        }

        [Fact]
        public void SlidesRemainingSkipTheHiddenSlide()
        {
            // Slide 4 is hidden. From slide 3, slides 5 and 6 remain, and none remain in "Main"
            // (slides 3 and 4). From slide 1, slides 2, 3, 5 and 6 remain, and slide 2 remains in
            // "Intro".
            addIn.Send("/oscpoint/slideshow/start", 3);
            addIn.WaitFor("/oscpoint/slideshow/currentslide", 3);
            addIn.WaitFor("/oscpoint/slideshow/slidesremaining", 2);
            addIn.WaitFor("/oscpoint/slideshow/section/slidesremaining", 0);
            Assert.True((bool)JObject.Parse((string)addIn.WaitFor("/oscpoint/v2/presentation").Arguments[0])["slideshow"]);

            addIn.Send("/oscpoint/goto/slide", 1);
            addIn.WaitFor("/oscpoint/slideshow/currentslide", 1);
            addIn.WaitFor("/oscpoint/slideshow/slidesremaining", 4);
            addIn.WaitFor("/oscpoint/slideshow/section/slidesremaining", 1);
        }

        [Fact]
        public void RibbonClickAllowsFileAccess()
        {
            // The click passes the opposite of the box's current state, so file access turns on
            // from its default of off. The add-in then reports it and answers files/list.
            addIn.Ribbon.Click("enableFileAccess");
            Assert.True(Properties.Settings.Default.enableFileAccess);
            addIn.WaitFor("/oscpoint/v2/files/enabled", true);

            addIn.Send("/oscpoint/files/list");
            addIn.WaitFor("/oscpoint/v2/files");
        }
    }
}
