// Example host: plays PowerPoint's part with the stand-in in stubs/PowerPoint. It loads the OSCPoint add-in as
// PowerPoint does, opens the decks named on its command line (one by default), and passes each ribbon checkbox
// id typed on standard input to the add-in's ribbon, as a click would. It runs until it is killed.
using System;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace OSCPoint.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Application application = new Application();
            ThisAddIn addIn = ThisAddIn.Start(application);
            RibbonHost ribbon = new RibbonHost(addIn.CreateRibbonExtensibilityObject());

            foreach (string name in args.Length > 0 ? args : new[] { "Example.pptx" })
            {
                OpenDeck(application, name);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "")
                {
                    ribbon.Click(line.Trim());
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        // 6 slides in 3 sections; slide 4 is hidden; slide 3 holds a 10 s clip, trimmed to 1 s - 9 s, with two bookmarks
        public static Presentation OpenDeck(Application application, string name)
        {
            Presentation presentation = new Presentation(name);
            for (int i = 1; i <= 6; i++)
            {
                presentation.Slides.Add(i);
            }
            presentation.SectionProperties.AddBeforeSlide(1, "Intro");
            presentation.SectionProperties.AddBeforeSlide(3, "Main");
            presentation.SectionProperties.AddBeforeSlide(5, "End");
            presentation.Slides[4].SlideShowTransition.Hidden = MsoTriState.msoTrue;

            MediaFormat clip = presentation.Slides[3].Shapes.AddMediaObject2("Clip").MediaFormat;
            clip.Length = 10000;
            clip.StartPoint = 1000;
            clip.EndPoint = 9000;
            clip.MediaBookmarks.Add(3000, "Verse");
            clip.MediaBookmarks.Add(6000, "Chorus");

            return application.Presentations.Open(presentation);
        }
    }
}
