// Stand-in for PowerPoint, which doesn't exist here: an in-memory PowerPoint with the members that OSCPoint calls,
// and the few that a host uses to build and open a deck (the constructor of Presentation, Presentations.Open,
// Slides.Add, SectionProperties.AddBeforeSlide, Shapes.AddMediaObject2, the MediaFormat setters and
// MediaBookmarks.Add). Each change that a person would see in PowerPoint is printed as one line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Holds decks only in memory and prints each change as a console line; unlike PowerPoint, it
    /// never reads or writes a deck file.
    /// </summary>
    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowPaused = 2,
        ppSlideShowBlackScreen = 3,
        /// <summary>
        /// PowerPoint also has ppSlideShowDone, 5, which this stub never reports.
        /// </summary>
        ppSlideShowWhiteScreen = 4
    }

    public enum PpPlayerState
    {
        ppPlaying = 0,
        ppPaused = 1,
        ppStopped = 2
    }

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);

    // PowerPoint's collections count from 1
    public class Collection<T> : IEnumerable
    {
        internal readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[int Index] => items[Index - 1];

        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
    }

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public Presentations Presentations { get; }

        /// <summary>
        /// This is null when no deck is open, whereas PowerPoint throws when ActivePresentation is
        /// read with none open.
        /// </summary>
        public Presentation ActivePresentation { get; internal set; }

        public DocumentWindow ActiveWindow => ActivePresentation?.Windows[1];

        public Collection<SlideShowWindow> SlideShowWindows { get; } = new Collection<SlideShowWindow>();

        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_PresentationCloseEventHandler PresentationClose;
        public event EApplication_WindowActivateEventHandler WindowActivate;

        internal void OnSlideShowBegin(SlideShowWindow Wn) => SlideShowBegin?.Invoke(Wn);
        internal void OnSlideShowNextSlide(SlideShowWindow Wn) => SlideShowNextSlide?.Invoke(Wn);
        internal void OnSlideShowEnd(Presentation Pres) => SlideShowEnd?.Invoke(Pres);
        internal void OnAfterPresentationOpen(Presentation Pres) => AfterPresentationOpen?.Invoke(Pres);
        internal void OnPresentationClose(Presentation Pres) => PresentationClose?.Invoke(Pres);
        internal void OnWindowActivate(Presentation Pres, DocumentWindow Wn) => WindowActivate?.Invoke(Pres, Wn);

        internal static void Print(string change) => Console.WriteLine("PowerPoint: " + change);
    }

    public class Presentations : Collection<Presentation>
    {
        private readonly Application application;

        internal Presentations(Application application)
        {
            this.application = application;
        }

        // opens a deck that the host has built
        public Presentation Open(Presentation presentation)
        {
            presentation.Application = application;
            presentation.Saved = MsoTriState.msoTrue;
            items.Add(presentation);
            application.ActivePresentation = presentation;
            presentation.Windows[1].View.Slide = presentation.Slides.Count > 0 ? presentation.Slides[1] : null;
            Application.Print("opened " + presentation.Name);
            application.OnAfterPresentationOpen(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        internal int nextSlideID = 256;

        public Presentation(string FileName)
        {
            Name = System.IO.Path.GetFileName(FileName);
            Path = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(FileName));
            Slides = new Slides(this);
            SlideShowSettings = new SlideShowSettings(this);
            SectionProperties = new SectionProperties(this);
            Windows.items.Add(new DocumentWindow(this));
        }

        public Application Application { get; internal set; }

        public string Name { get; }

        public string Path { get; }

        /// <summary>
        /// Read-only outside the stub, whereas PowerPoint lets callers set Saved.
        /// </summary>
        public MsoTriState Saved { get; internal set; } = MsoTriState.msoTrue;

        public Slides Slides { get; }

        public SlideShowSettings SlideShowSettings { get; }

        public SlideShowWindow SlideShowWindow { get; internal set; }

        public SectionProperties SectionProperties { get; }

        public Collection<DocumentWindow> Windows { get; } = new Collection<DocumentWindow>();

        public void Save()
        {
            // Only marks the deck saved; PowerPoint would write it to its file.
            Saved = MsoTriState.msoTrue;
            Application.Print("saved " + Name);
        }

        public void Close()
        {
            Application.Presentations.items.Remove(this);
            if (Application.ActivePresentation == this)
            {
                Application.ActivePresentation = Application.Presentations.items.FirstOrDefault();
            }
            Application.Print("closed " + Name);
            Application.OnPresentationClose(this);
        }
    }

    public class DocumentWindow
    {
        private readonly Presentation presentation;

        internal DocumentWindow(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public View View { get; } = new View();

        public void Activate()
        {
            presentation.Application.ActivePresentation = presentation;
            Application.Print("activated " + presentation.Name);
            presentation.Application.OnWindowActivate(presentation, this);
        }
    }

    public class View
    {
        public Slide Slide { get; set; }
    }

    public class Slides : Collection<Slide>
    {
        private readonly Presentation presentation;

        internal Slides(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// Takes no layout, unlike PowerPoint's Slides.Add(Index, Layout).
        /// </summary>
        public Slide Add(int Index)
        {
            Slide slide = new Slide(presentation, presentation.nextSlideID++);
            items.Insert(Index - 1, slide);
            return slide;
        }
    }

    public class Slide
    {
        private readonly Presentation presentation;

        internal Slide(Presentation presentation, int id)
        {
            this.presentation = presentation;
            SlideID = id;
            SlideShowTransition = new SlideShowTransition(this);
        }

        public int SlideID { get; }

        public int SlideIndex => presentation.Slides.items.IndexOf(this) + 1;

        /// <summary>
        /// Same as SlideIndex here; in PowerPoint the number also follows the deck's
        /// first-slide-number setting.
        /// </summary>
        public int SlideNumber => SlideIndex;

        public int sectionIndex => presentation.SectionProperties.IndexOf(SlideIndex);

        public SlideShowTransition SlideShowTransition { get; }

        public Shapes Shapes { get; } = new Shapes();

        public object Parent => presentation;

        // writes a blank image of the size and format asked for
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            // A ScaleWidth or ScaleHeight of 0 makes Bitmap throw, while PowerPoint exports at the
            // slide's own size when the scale is omitted.
            using (Bitmap image = new Bitmap(ScaleWidth, ScaleHeight))
            using (System.IO.FileStream file = System.IO.File.Create(FileName))
            {
                image.Save(file, FilterName.ToLower() == "png" ? ImageFormat.Png : ImageFormat.Jpeg);
            }
        }

        internal void MarkUnsaved(string change)
        {
            presentation.Saved = MsoTriState.msoFalse;
            Application.Print(presentation.Name + " slide " + SlideIndex + " " + change);
        }
    }

    public class SlideShowTransition
    {
        private readonly Slide slide;
        private MsoTriState hidden = MsoTriState.msoFalse;

        internal SlideShowTransition(Slide slide)
        {
            this.slide = slide;
        }

        public MsoTriState Hidden
        {
            get => hidden;
            set
            {
                hidden = value;
                slide.MarkUnsaved(value == MsoTriState.msoTrue ? "hidden" : "unhidden");
            }
        }
    }

    public class SectionProperties
    {
        private class Section
        {
            public string ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            public string Name;
            public int FirstSlide;
        }

        private readonly Presentation presentation;
        private readonly List<Section> sections = new List<Section>();

        internal SectionProperties(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public int Count => sections.Count;

        public string Name(int sectionIndex) => sections[sectionIndex - 1].Name;

        public string SectionID(int sectionIndex) => sections[sectionIndex - 1].ID;

        public int FirstSlide(int sectionIndex) => sections[sectionIndex - 1].FirstSlide;

        public int SlidesCount(int sectionIndex)
        {
            int next = sectionIndex < Count ? FirstSlide(sectionIndex + 1) : presentation.Slides.Count + 1;
            return next - FirstSlide(sectionIndex);
        }

        public int AddBeforeSlide(int SlideIndex, string sectionName)
        {
            sections.Add(new Section { Name = sectionName, FirstSlide = SlideIndex });
            sections.Sort((a, b) => a.FirstSlide.CompareTo(b.FirstSlide));
            return IndexOf(SlideIndex);
        }

        internal int IndexOf(int slideIndex) => sections.Count(section => section.FirstSlide <= slideIndex);
    }

    public class Shapes : Collection<Shape>
    {
        /// <summary>
        /// Takes only a file name, used as the shape's Name and never opened; PowerPoint loads the
        /// media file and takes placement arguments too.
        /// </summary>
        public Shape AddMediaObject2(string FileName)
        {
            Shape shape = new Shape { Name = FileName, Type = MsoShapeType.msoMedia, MediaFormat = new MediaFormat() };
            items.Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        internal Player player;

        public string Name { get; internal set; }

        public MsoShapeType Type { get; internal set; }

        public MediaFormat MediaFormat { get; internal set; }
    }

    // times in ms
    public class MediaFormat
    {
        /// <summary>
        /// Settable here; in PowerPoint Length is read-only and comes from the media file.
        /// </summary>
        public int Length { get; set; }

        public int StartPoint { get; set; }

        public int EndPoint { get; set; }

        public MediaBookmarks MediaBookmarks { get; } = new MediaBookmarks();
    }

    public class MediaBookmarks
    {
        internal readonly SortedSet<int> positions = new SortedSet<int>();

        /// <summary>
        /// The name is dropped; PowerPoint keeps it with the bookmark.
        /// </summary>
        public void Add(int Position, string Name) => positions.Add(Position);
    }

    public class SlideShowSettings
    {
        private readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public NamedSlideShows NamedSlideShows { get; } = new NamedSlideShows();

        public SlideShowWindow Run()
        {
            SlideShowWindow window = new SlideShowWindow(presentation);
            presentation.SlideShowWindow = window;
            presentation.Application.SlideShowWindows.items.Add(window);
            window.View.Slide = presentation.Slides[1];
            Application.Print("slide show of " + presentation.Name + " started");
            presentation.Application.OnSlideShowBegin(window);
            window.View.GotoSlide(1);
            return window;
        }
    }

    public class NamedSlideShows : Collection<NamedSlideShow>
    {
        public NamedSlideShow Add(string Name, object safeArrayOfSlideIDs)
        {
            NamedSlideShow show = new NamedSlideShow { Name = Name, SlideIDs = (int[])safeArrayOfSlideIDs };
            items.Add(show);
            Application.Print("named slide show " + Name + " created");
            return show;
        }
    }

    public class NamedSlideShow
    {
        public string Name { get; internal set; }

        public int[] SlideIDs { get; internal set; }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new SlideShowView(this);
        }

        public Presentation Presentation { get; }

        public SlideShowView View { get; }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow window;
        private PpSlideShowState state = PpSlideShowState.ppSlideShowRunning;
        private bool laserPointerEnabled;

        internal SlideShowView(SlideShowWindow window)
        {
            this.window = window;
        }

        public Slide Slide { get; internal set; }

        public PpSlideShowState State
        {
            get => state;
            set
            {
                state = value;
                Application.Print("slide show " + value.ToString().Substring("ppSlideShow".Length));
            }
        }

        public bool LaserPointerEnabled
        {
            get => laserPointerEnabled;
            set
            {
                laserPointerEnabled = value;
                Application.Print("laser pointer " + (value ? "on" : "off"));
            }
        }

        // after the last visible slide, the show ends
        public void Next()
        {
            Slide next = Visible().FirstOrDefault(slide => slide.SlideIndex > Slide.SlideIndex);
            if (next == null)
            {
                Exit();
                return;
            }
            GotoSlide(next.SlideIndex);
        }

        public void Previous()
        {
            Slide previous = Visible().LastOrDefault(slide => slide.SlideIndex < Slide.SlideIndex);
            if (previous != null)
            {
                GotoSlide(previous.SlideIndex);
            }
        }

        /// <summary>
        /// ResetSlide is ignored here; in PowerPoint it decides whether the slide's animations
        /// start over.
        /// </summary>
        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            Slide = window.Presentation.Slides[Index];
            Application.Print("slide show at slide " + Index);
            window.Presentation.Application.OnSlideShowNextSlide(window);
        }

        public void Exit()
        {
            Presentation presentation = window.Presentation;
            presentation.Application.SlideShowWindows.items.Remove(window);
            presentation.SlideShowWindow = null;
            Application.Print("slide show of " + presentation.Name + " ended");
            presentation.Application.OnSlideShowEnd(presentation);
        }

        /// <summary>
        /// Matches ShapeId against shape names; PowerPoint matches it against each shape's Id.
        /// </summary>
        public Player Player(string ShapeId)
        {
            Shape shape = Slide.Shapes.items.First(item => item.Name == ShapeId);
            return shape.player ?? (shape.player = new Player(shape));
        }

        // the stand-in has no animations: no clicks on any slide
        public int GetClickIndex() => 0;

        public int GetClickCount() => 0;

        private IEnumerable<Slide> Visible() => window.Presentation.Slides.items.Where(slide => slide.SlideShowTransition.Hidden == MsoTriState.msoFalse);
    }

    // CurrentPosition is in ms from the clip's start point and advances while it plays; at the end point it stops.
    public class Player
    {
        private readonly Shape shape;
        private readonly Stopwatch clock = new Stopwatch();
        private int position;
        private PpPlayerState state = PpPlayerState.ppStopped;

        internal Player(Shape shape)
        {
            this.shape = shape;
        }

        public PpPlayerState State
        {
            get
            {
                Advance();
                return state;
            }
        }

        public int CurrentPosition
        {
            get
            {
                Advance();
                return position;
            }
            set
            {
                Advance();
                position = value;
                Print();
            }
        }

        public void Play() => Set(PpPlayerState.ppPlaying, position);

        public void Pause() => Set(PpPlayerState.ppPaused, CurrentPosition);

        public void Stop() => Set(PpPlayerState.ppStopped, 0);

        public void GoToNextBookmark()
        {
            int current = CurrentPosition;
            GoTo(Bookmarks().Where(bookmark => bookmark > current));
        }

        public void GoToPreviousBookmark()
        {
            int current = CurrentPosition;
            GoTo(Bookmarks().Where(bookmark => bookmark < current).Reverse());
        }

        // bookmarks are times in the clip; positions count from its start point
        private IEnumerable<int> Bookmarks() => shape.MediaFormat.MediaBookmarks.positions.Select(bookmark => bookmark - shape.MediaFormat.StartPoint);

        private void GoTo(IEnumerable<int> bookmarks)
        {
            foreach (int bookmark in bookmarks.Take(1))
            {
                CurrentPosition = bookmark;
            }
        }

        private void Advance()
        {
            if (state != PpPlayerState.ppPlaying)
            {
                return;
            }
            position += (int)clock.ElapsedMilliseconds;
            clock.Restart();
            if (position >= shape.MediaFormat.EndPoint - shape.MediaFormat.StartPoint)
            {
                Stop();
            }
        }

        private void Set(PpPlayerState newState, int newPosition)
        {
            state = newState;
            position = newPosition;
            clock.Restart();
            Print();
        }

        private void Print()
        {
            Application.Print("media " + shape.Name + " " + state.ToString().Substring(2).ToLower() + " at " + position + " ms");
        }
    }
}
