/*
 * Adds a custom slide show with the given name and slide indices to a presentation's slide show
 * settings and returns it, with no checks made here.
 */
using NLog;
using Microsoft.Office.Interop.PowerPoint;

namespace OSCPoint
{
    public class NamedSlideShowHelper
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static NamedSlideShow CreateNamedSlideShow(Presentation Pres, string namedSlideShowName, int[] slideIndices)
        {
            NamedSlideShows namedSlideShows = Pres.SlideShowSettings.NamedSlideShows;
            NamedSlideShow namedSlideShow = namedSlideShows.Add(namedSlideShowName, slideIndices);
            return namedSlideShow;
        }


    }
}
