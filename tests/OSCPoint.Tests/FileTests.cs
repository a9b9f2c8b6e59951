/*
 * these tests drive the add-in through OSC messages sent via the shared fixture, then check its
 * file feedbacks, the stored settings, and what PowerPoint and the disk hold afterwards. Each test
 * starts from a reset deck, with no Decks folder and no marker file. Sync is called before
 * asserting that something did not happen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OSCPoint.Tests
{
    // the file actions and feedbacks, with file access on, and what they refuse
    [Collection("AddIn")]
    public class FileTests
    {
        private readonly AddInFixture addIn;
        private readonly Presentation deck;
        /// <summary>
        /// the trailing backslash lets file names be appended directly, and the activefolder
        /// fullpath feedback must equal this string.
        /// </summary>
        private readonly string folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Decks\";
        /// <summary>
        /// the fake deck writes this marker when it is launched, so a missing marker means nothing
        /// was opened.
        /// </summary>
        private readonly string opened = Path.GetTempPath() + "oscpoint-tests-opened";

        public FileTests(AddInFixture addIn)
        {
            this.addIn = addIn;
            deck = addIn.Reset();
            // leftovers would make the first listing differ from "[]" or leave a stale marker
            // behind.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            File.Delete(opened);
        }

        [Fact]
        public void SetPathListAndOpen()
        {
            Properties.Settings.Default.enableFileAccess = true;
            // the padding is expected to be trimmed: the stored and reported path is \Decks\,
            // under the user profile.
            addIn.Send("/oscpoint/files/setpath", @"  \Decks\ ");
            addIn.WaitFor("/oscpoint/v2/files/activefolder", @"\Decks\");
            addIn.WaitFor("/oscpoint/v2/files/activefolder/fullpath", folder);
            addIn.WaitFor("/oscpoint/v2/files", "[]");
            // a fresh Settings instance reads back the stored value rather than the one held in
            // Default.
            Assert.Equal(@"\Decks\", new Properties.Settings().path);
            // this path climbs out of the profile, so the stored path must stay the same and no
            // Outside folder may appear.
            addIn.Send("/oscpoint/files/setpath", @"..\Outside");
            addIn.Sync();
            Assert.Equal(@"\Decks\", new Properties.Settings().path);
            Assert.False(Directory.Exists(folder + @"..\..\Outside"));

            // Process.Start hands a document to the Windows shell, which this machine lacks: this one runs and writes down its path
            File.WriteAllText(folder + "Talk.pptx", "#!/bin/sh\necho \"$0\" >> " + opened + "\n");
            // the same script one level above Decks tests an open that escapes the folder.
            File.Copy(folder + "Talk.pptx", folder + @"..\Outside.pptx", true);
            Process.Start("chmod", "+x " + Path.GetFullPath(folder + "Talk.pptx") + " " + Path.GetFullPath(folder + @"..\Outside.pptx")).WaitForExit();
            // the ~$ lock file and the .txt file must both be left out of the listing.
            File.WriteAllText(folder + "~$Talk.pptx", "");
            File.WriteAllText(folder + "Notes.txt", "");
            addIn.Send("/oscpoint/files/list");
            // the "[]" from setpath was already received, so this waits for a non-empty list.
            addIn.Until(() => addIn.Received("/oscpoint/v2/files").Any(message => !message.Arguments[0].Equals("[]")));
            JArray files = JArray.Parse((string)addIn.Received("/oscpoint/v2/files").Last().Arguments[0]);
            Assert.Equal(new[] { "Talk.pptx" }, files.Select(file => (string)file["name"]));

            // these opens use a wrong extension, a missing file and an outside path, and the next
            // one is sent with access off; none may launch anything.
            addIn.Send("/oscpoint/files/open", "Notes.txt");
            addIn.Send("/oscpoint/files/open", "Missing.pptx");
            addIn.Send("/oscpoint/files/open", @"..\Outside.pptx");
            addIn.Sync();
            Properties.Settings.Default.enableFileAccess = false;
            addIn.Send("/oscpoint/files/open", "Talk.pptx");
            addIn.Sync();
            Assert.False(File.Exists(opened));

            Properties.Settings.Default.enableFileAccess = true;
            addIn.Send("/oscpoint/files/open", "Talk.pptx");
            // the script appends $0, its own path, so the marker must hold exactly one line.
            addIn.Until(() => File.Exists(opened) && File.ReadAllText(opened) == Path.GetFullPath(folder + "Talk.pptx") + "\n");
        }

        [Fact]
        public void CloseAbortsSavesOrDiscardsUnsavedChanges()
        {
            Properties.Settings.Default.enableFileAccess = true;
            Presentation second = Example.Program.OpenDeck(addIn.Application, "Second.pptx");
            // hiding a slide leaves each deck with unsaved changes.
            deck.Slides[2].SlideShowTransition.Hidden = MsoTriState.msoTrue;
            second.Slides[2].SlideShowTransition.Hidden = MsoTriState.msoTrue;

            // a plain close of an unsaved deck is expected to do nothing, so both decks stay open.
            addIn.Send("/oscpoint/files/close", "Deck.pptx");
            addIn.Sync();
            Assert.Equal(2, addIn.Application.Presentations.Count);

            addIn.Send("/oscpoint/files/close/save", "Deck.pptx");
            addIn.Until(() => addIn.Application.Presentations.Count == 1);
            Assert.Equal(MsoTriState.msoTrue, deck.Saved);

            // with no name given, force closes the one deck left, and Saved stays false, so its
            // change was discarded.
            addIn.Send("/oscpoint/files/close/force");
            addIn.WaitFor("/oscpoint/v2/event", "presentation_close", "Second.pptx");
            Assert.Equal(0, addIn.Application.Presentations.Count);
            Assert.Equal(MsoTriState.msoFalse, second.Saved);
        }

        [Fact]
        public void WithoutFileAccessNothingIsClosedOrListed()
        {
            // no setting is changed here, and the enabled feedback is expected to read false.
            addIn.Send("/oscpoint/files/close/force", "Deck.pptx");
            addIn.Send("/oscpoint/files/list");
            addIn.WaitFor("/oscpoint/v2/files/enabled", false);
            addIn.Sync();
            Assert.Equal(1, addIn.Application.Presentations.Count);
            Assert.Empty(addIn.Received("/oscpoint/v2/files"));
        }
    }
}
