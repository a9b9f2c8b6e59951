/*
 * Data holders describing an open presentation and its sections, with public fields and no logic;
 * sections stays null until a caller assigns a list.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;

namespace OSCPoint
{
    class PresentationInfo
    {
        public string name;
        public string path;
        public int slideCount;
        public bool saved;
        public bool active;
        public bool slideshow;
        public List<SectionInfo> sections;

    }

    class SectionInfo
    {
        public string id;
        public string name;
        public int firstSlide;
        public int lastSlide;
        public int slideCount;
    }
}
