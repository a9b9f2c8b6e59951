/*
 * Counts slides that are not hidden in a slide show: across the whole presentation, after a given
 * slide, or after it within its own section. Each count walks the slides in order, tests
 * SlideShowTransition.Hidden against msoFalse, and prints the result to debug output.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using NLog;

namespace OSCPoint
{
    public class HiddenSlideHelper
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static int CountVisibleSlides(Presentation presentation)
        {
            int count = 0;
            foreach (Slide slide in presentation.Slides)
            {
                if (slide.SlideShowTransition.Hidden == MsoTriState.msoFalse)
                {
                    count += 1;
                }
            }
            Debug.Print("Visible slides: " + count);
            return count;
        }
        /// <summary>
        /// Slides up to and including the current one are not counted, because the flag turns on
        /// only after the current slide is passed. E.g. slides 1 to 5, current slide 2, slide 4
        /// hidden: slides 3 and 5 count, giving 2.
        /// </summary>
        public static int CountVisibleSlidesLeft(Presentation presentation, Slide currentSlide)
        {
            int count = 0;
            bool isAfterCurrentSlide = false;
            foreach (Slide slide in presentation.Slides)
            {
                if (isAfterCurrentSlide)
                {
                    if (slide.SlideShowTransition.Hidden == MsoTriState.msoFalse)
                    {
                        count += 1;
                    }
                }
                // Set after the count check on purpose, so the current slide itself is never
                // counted.
                if (slide.SlideIndex == currentSlide.SlideIndex)
                {
                    isAfterCurrentSlide = true;
                }
            }

            Debug.Print("Visible slides left: " + count);
            return count;
        }

        public static int CountVisibleSlidesLeftInSection(Presentation presentation, Slide currentSlide)
        {
            int count = 0;
            bool isAfterCurrentSlide = false;
            foreach (Slide slide in presentation.Slides)
            {
                // Slides in other sections are skipped entirely, so the count ends at the section
                // boundary even when later sections still hold visible slides.
                if (slide.sectionIndex == currentSlide.sectionIndex)
                {
                    if (isAfterCurrentSlide)
                    {
                        if (slide.SlideShowTransition.Hidden == MsoTriState.msoFalse)
                        {
                            count += 1;
                        }
                    }
                    if (slide.SlideIndex == currentSlide.SlideIndex)
                    {
                        isAfterCurrentSlide = true;
                    }
                }
            }
            Debug.Print("Visible slides left in section: " + count);
            return count;
        }
    }
}
