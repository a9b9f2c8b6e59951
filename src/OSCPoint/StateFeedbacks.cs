/*
 * Builds the add-in's state feedback and adds it to OscController's bundle. There are three kinds:
 * a JSON array describing each open presentation, a JSON object for the active one, and the older
 * single-value messages under /oscpoint/presentation and /oscpoint/slideshow. GetPresentationInfo
 * builds the JSON for the first two. Everything is read from Globals.ThisAddIn.Application, so the
 * add-in must be started before any method here runs. Text goes out as a string and again as its
 * UTF-8 bytes in one message, so a receiver can take either argument.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using NLog;
using SharpOSC;
using System.Collections.Generic;
using System.Text;

namespace OSCPoint
{
    public class StateFeedbacks
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void UpdatePresentationsFeedback()
        {
            // One entry per open presentation, in the order the Presentations collection yields
            // them; with none open the JSON is "[]".
            List<PresentationInfo> presentations = new List<PresentationInfo>();

            foreach (Presentation presentation in Globals.ThisAddIn.Application.Presentations)
            {
                presentations.Add(GetPresentationInfo(presentation));
            }

            string json = JsonConvert.SerializeObject(presentations);
            OscController.AddToBundle(new OscMessage("/oscpoint/v2/presentations", json, Encoding.UTF8.GetBytes(json)));
        }

        public static void UpdatePresentationFeedback()
        {
            var app = Globals.ThisAddIn.Application;
            // This is what goes out when nothing is open. Name and path are "" rather than null,
            // and the other fields keep their defaults, so the JSON holds slideCount 0, saved
            // false and sections null.
            PresentationInfo presentationInfo = new PresentationInfo() { name = "", path = "" };

            if (app.Presentations.Count > 0)
            {
                presentationInfo = GetPresentationInfo(app.ActivePresentation);
            }

            string json = JsonConvert.SerializeObject(presentationInfo);
            OscController.AddToBundle(new OscMessage("/oscpoint/v2/presentation", json, Encoding.UTF8.GetBytes(json)));
        }

        public static void UpdateV1Feedbacks()
        {
            var app = Globals.ThisAddIn.Application;

            // Nothing is sent with no presentation open. With no show running, only the four
            // values below go out, so currentslide and the two remaining counts exist only during
            // a show.
            if (app.Presentations.Count == 0)
            {
                return;
            }

            Presentation presentation = app.ActivePresentation;

            OscController.AddToBundle(new OscMessage("/oscpoint/presentation/name", presentation.Name, Encoding.UTF8.GetBytes(presentation.Name)));
            OscController.AddToBundle(new OscMessage("/oscpoint/presentation/slides/count", presentation.Slides.Count));
            OscController.AddToBundle(new OscMessage("/oscpoint/presentation/slides/count/visible", HiddenSlideHelper.CountVisibleSlides(presentation)));
            OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/state", Globals.ThisAddIn.presentationData.state));

            if (app.SlideShowWindows.Count == 0)
            {
                return;
            }

            SlideShowWindow slideShowWindow = app.SlideShowWindows[1];
            Slide slide = slideShowWindow.View.Slide;

            OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/currentslide", slide.SlideNumber));
            // Hidden slides are skipped. On slide 3 of the example deck (slide 4 hidden, sections
            // starting at 1, 3 and 5) this gives 2 left (slides 5 and 6) and 0 left in "Main"; on
            // slide 1 it gives 4 and 1.
            OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/slidesremaining", HiddenSlideHelper.CountVisibleSlidesLeft(slideShowWindow.Presentation, slide)));
            OscController.AddToBundle(new OscMessage("/oscpoint/slideshow/section/slidesremaining", HiddenSlideHelper.CountVisibleSlidesLeftInSection(slideShowWindow.Presentation, slide)));
        }

        private static PresentationInfo GetPresentationInfo(Presentation presentation)
        {
            var app = Globals.ThisAddIn.Application;
            SectionProperties sectionProperties = presentation.SectionProperties;
            List<SectionInfo> sections = new List<SectionInfo>();

            for (int i = 1; i <= sectionProperties.Count; i++)
            {
                // Sections are 1-based. For example, "Main" starts at slide 3 with 2 slides, so
                // lastSlide is 3 + 2 - 1 = 4; a section with no slides gets a lastSlide one below
                // its firstSlide.
                int firstSlide = sectionProperties.FirstSlide(i);
                int slideCount = sectionProperties.SlidesCount(i);
                sections.Add(new SectionInfo()
                {
                    id = sectionProperties.SectionID(i),
                    name = sectionProperties.Name(i),
                    firstSlide = firstSlide,
                    lastSlide = firstSlide + slideCount - 1,
                    slideCount = slideCount
                });
            }

            bool slideshow = false;
            foreach (SlideShowWindow slideShowWindow in app.SlideShowWindows)
            {
                // Matching is by Name, not by object: the flag is set when any show window's
                // presentation has the same name.
                slideshow |= slideShowWindow.Presentation.Name == presentation.Name;
            }

            // Both callers reach this only with at least one presentation open, and
            // ActivePresentation is read here. Only msoTrue counts as saved.
            return new PresentationInfo()
            {
                name = presentation.Name,
                path = presentation.Path,
                slideCount = presentation.Slides.Count,
                saved = presentation.Saved == MsoTriState.msoTrue,
                active = presentation.Name == app.ActivePresentation.Name,
                slideshow = slideshow,
                sections = sections
            };
        }
    }
}
