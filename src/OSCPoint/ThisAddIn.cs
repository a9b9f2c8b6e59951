/*
 * Connects the add-in to PowerPoint: startup starts OSC and the controller and media timers,
 * subscribes to six application events and announces the assembly version. Presentation-level
 * events are sent with the presentation's name, then refresh the presentation-list, presentation
 * and v1 state feedbacks. A slide change instead sends the slide number with its click position,
 * then refreshes media info, the preview export and the v1 feedbacks. The start and end of a slide
 * show also switch presentationData.state between running and edit.
 */
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;

namespace OSCPoint
{
    public partial class ThisAddIn
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled in by Ribbon.Ribbon_Load when the host loads the ribbon; it is null before that.
        /// </summary>
        internal IRibbonUI ribbonUI;

        internal PresentationData presentationData = new PresentationData();

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Osc.Start();
            OscController.SetTimers();
            MediaFeedbacks.SetTimers();

            Application.AfterPresentationOpen += Application_AfterPresentationOpen;
            Application.PresentationClose += Application_PresentationClose;
            Application.WindowActivate += Application_WindowActivate;
            Application.SlideShowBegin += Application_SlideShowBegin;
            Application.SlideShowNextSlide += Application_SlideShowNextSlide;
            Application.SlideShowEnd += Application_SlideShowEnd;

            // Version.ToString gives all four parts, for example 1.2.0.0.
            EventFeedbacks.Send("add_in_startup", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            Osc.Stop();
        }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        private void Application_AfterPresentationOpen(Presentation Pres)
        {
            SendPresentationEvent("presentation_open", Pres.Name);
        }

        private void Application_PresentationClose(Presentation Pres)
        {
            SendPresentationEvent("presentation_close", Pres.Name);
        }

        private void Application_WindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            SendPresentationEvent("window_activate", Pres.Name);
        }

        private void Application_SlideShowBegin(SlideShowWindow Wn)
        {
            presentationData.state = "running";
            // The starting slide's number becomes a fourth argument: for example slideshow_begin,
            // Deck.pptx, its 9 UTF-8 bytes, then 1.
            SendPresentationEvent("slideshow_begin", Wn.Presentation.Name, Wn.View.Slide.SlideNumber);
        }

        private void Application_SlideShowNextSlide(SlideShowWindow Wn)
        {
            Slide slide = Wn.View.Slide;
            EventFeedbacks.Send("slideshow_next_slide", slide.SlideNumber, Wn.View.GetClickIndex(), Wn.View.GetClickCount());
            MediaFeedbacks.SetMediaInfo(slide);
            PreviewController.DoExport(slide);
            // Unlike SendPresentationEvent, this path refreshes only the v1 feedbacks.
            StateFeedbacks.UpdateV1Feedbacks();
        }

        private void Application_SlideShowEnd(Presentation Pres)
        {
            presentationData.state = "edit";
            SendPresentationEvent("slideshow_end", Pres.Name);
        }

        // the event with the presentation's name as a string and as UTF-8 bytes, then the state feedbacks
        private static void SendPresentationEvent(string eventName, string name, params object[] args)
        {
            // With no extra arguments the event carries three values; any extras follow the bytes
            // in the order given.
            EventFeedbacks.Send(new object[] { eventName, name, Encoding.UTF8.GetBytes(name) }.Concat(args).ToArray());
            StateFeedbacks.UpdatePresentationsFeedback();
            StateFeedbacks.UpdatePresentationFeedback();
            StateFeedbacks.UpdateV1Feedbacks();
        }
    }
}
