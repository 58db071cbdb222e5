/*
 * Checks the command bar manager's behaviour that runs without a live Outlook. The shared UiThread
 * fixture starts one message-loop thread that stands in for Outlook's UI thread, and Run executes
 * test code on it synchronously. The tests check four things: a click delegate made by the manager
 * runs on that thread; inspectors registered with a zero window handle get their controls only on
 * a later call that has a handle; Word-mail faces travel through the clipboard without losing the
 * user's clipboard text; and GetMask separates the key colour. The fake inspector throws
 * CreationStarted from its CommandBars getter, so that exception marks the point where the manager
 * starts building controls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using MiraTia.Outlook.CmdBar;
using Xunit;

namespace MiraTia.Outlook.CmdBar.Tests
{
    /// <summary>
    /// What runs without a live Outlook (Mono has no COM): the click marshalling, the
    /// inspector bookkeeping and the button mask. Needs an X display (xvfb-run).
    /// </summary>
    public class ManagerTests : IClassFixture<ManagerTests.UiThread>
    {
        /// <summary>
        /// A thread with a message loop, as Outlook's UI thread. It makes the first Windows Forms
        /// context of the process (Mono shares one marshalling control between all of them).
        /// </summary>
        public class UiThread : IDisposable
        {
            private readonly Thread thread;
            private Control control;
            public int ThreadId;

            public UiThread()
            {
                // The constructor blocks on this event until the thread has built its Manager and
                // control, so Run can never reach a control that does not exist yet.
                ManualResetEvent ready = new ManualResetEvent(false);
                thread = new Thread(() =>
                {
                    ThreadId = Thread.CurrentThread.ManagedThreadId;
                    // The instance is dropped; it is built on the loop thread before the Control
                    // so that it creates the process's first Windows Forms context.
                    new Manager();
                    control = new Control();
                    // Forcing the handle to exist lets Invoke from other threads work;
                    // Control.Invoke on a control without a handle throws.
                    control.CreateControl();
                    ready.Set();
                    // Application.Run with no form pumps messages until ExitThread, and that loop
                    // is what executes the Invoke calls made through Run.
                    Application.Run();
                });
                // Windows Forms clipboard calls need an STA thread, and the apartment state must
                // be set before Start.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }

            public void Run(Action action)
            {
                // Invoke waits until the action has finished on the loop thread and rethrows its
                // exception, so a failed Assert inside Run fails the calling test.
                control.Invoke(new MethodInvoker(action));
            }

            public void Dispose()
            {
                // ExitThread has to run on the loop thread itself to end Application.Run, and it
                // must run before Join, or Join would wait forever.
                Run(Application.ExitThread);
                thread.Join();
            }
        }

        private readonly UiThread ui;

        public ManagerTests(UiThread ui)
        {
            this.ui = ui;
        }

        /// <summary>
        /// An inspector that records what the library asks of it; reaching its command bars means
        /// the library has started to create controls.
        /// </summary>
        private class RecordingInspector : Inspector
        {
            public int WordMailChecks;
            /// <summary>
            /// Reading the command bars is the first step of control creation, so throwing here
            /// lets a test see when creation starts.
            /// </summary>
            public CommandBars CommandBars { get { throw new CreationStarted(); } }
            /// <summary>
            /// Counts the Word-mail checks; the test uses the count to tell how many times the
            /// manager began work on this inspector.
            /// </summary>
            public bool IsWordMail() { WordMailChecks++; return false; }
            public object WordEditor { get { return null; } }
        }

        private class CreationStarted : System.Exception { }

        [Fact]
        public void ClickRunsOnTheThreadThatMadeTheManager()
        {
            ButtonClickEvent click = null;
            int clickThread = 0;
            // The manager is built on the UI thread, but its click delegate is called from the
            // test thread.
            ui.Run(() => click = new Manager().MakeSTAButtonClickEventCall(() => clickThread = Thread.CurrentThread.ManagedThreadId));

            click();

            // This confirms the test thread really differs from the UI thread, so the next assert
            // proves marshalling and not a same-thread call.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, ui.ThreadId);
            Assert.Equal(ui.ThreadId, clickThread);
        }

        [Fact]
        public void ZeroWindowHandleDefersCreationToTheFirstActivateWithAHandle()
        {
            using (Manager manager = new Manager())
            {
                // A popup is registered so that activating an inspector has controls to create.
                manager.AddMenuPopup("Courier", "courier", 30002, 0, false, true, true);
                RecordingInspector later = new RecordingInspector(), now = new RecordingInspector(), closed = new RecordingInspector();

                // With a zero handle, neither registration nor activation creates anything, and
                // deactivating an unknown inspector is accepted.
                manager.NewInspector(later, IntPtr.Zero);
                manager.Activate(later, IntPtr.Zero);
                manager.Deactivate(new RecordingInspector());
                Assert.Equal(0, later.WordMailChecks);
                // An inspector that is closed before it ever gets a handle is not checked, and it
                // can be registered again afterwards.
                manager.NewInspector(closed, IntPtr.Zero);
                manager.Deactivate(closed);
                manager.Close(closed);
                Assert.Equal(0, closed.WordMailChecks);
                manager.NewInspector(closed, IntPtr.Zero);

                // The first activation with a handle starts creation: one Word-mail check, then
                // the throwing CommandBars getter.
                Assert.Throws<CreationStarted>(() => manager.Activate(later, (IntPtr)1));
                Assert.Equal(1, later.WordMailChecks);
                // A second activation does not start creation again, even though the first attempt
                // threw.
                manager.Activate(later, (IntPtr)1);
                Assert.Equal(1, later.WordMailChecks);
                // Registering an inspector that already has a handle is refused with
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => manager.NewInspector(later, (IntPtr)1));

                // A new inspector that arrives with a handle gets its controls at once.
                Assert.Throws<CreationStarted>(() => manager.NewInspector(now, (IntPtr)2));
                Assert.Equal(1, now.WordMailChecks);
            }
        }

        /// <summary>
        /// A Word-mail button: PasteFace takes the face from the clipboard and, as Word does, leaves
        /// its own face and mask formats there.
        /// </summary>
        private class PastingButton : CommandBarButton
        {
            public byte[] Face;
            public int Id { get { return 0; } }
            public string Caption { get; set; }
            public string Tag { get; set; }
            public bool BeginGroup { get; set; }
            public bool Visible { get; set; }
            public bool Enabled { get; set; }
            public void Delete(object Temporary) { }
            public MsoButtonStyle Style { get; set; }
            public MsoButtonState State { get; set; }
            public stdole.IPictureDisp Picture { get; set; }
            public stdole.IPictureDisp Mask { get; set; }
            public event _CommandBarButtonEvents_ClickEventHandler Click { add { } remove { } }

            public void PasteFace()
            {
                // Face stays null when the clipboard holds no "WordFace" data.
                MemoryStream face = Clipboard.GetDataObject().GetData("WordFace") as MemoryStream;
                Face = face == null ? null : face.ToArray();
                // Replaces the clipboard with a 64-byte face and an 8-byte mask, which are the
                // formats the library later writes in.
                DataObject left = new DataObject();
                left.SetData("WordFace", false, new MemoryStream(new byte[64]));
                left.SetData("WordMask", false, new MemoryStream(new byte[8]));
                Clipboard.SetDataObject(left);
            }
        }

        [Fact]
        public void WordMailFaceIsPastedAsA32BitImageInTheFormatsWordLeft()
        {
            PastingButton button = new PastingButton();
            string kept = null;
            ui.Run(() =>
            {
                Clipboard.SetText("the user's text");
                using (Bitmap image = new Bitmap(4, 2, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(image))
                        g.Clear(Color.Red);
                    // On this first call the clipboard has no "WordFace" format yet, so nothing
                    // reaches the button.
                    PictureUtil.SetButtonFace(button, image, false);
                    Assert.Null(button.Face);
                    // After the first paste, "WordFace" and "WordMask" are on the clipboard, so
                    // this call finds a face to paste.
                    PictureUtil.SetButtonFace(button, image, false);
                }
                // Read on the UI thread, because the clipboard needs the STA thread.
                kept = Clipboard.GetText();
            });

            Assert.Equal("the user's text", kept);

            // A 40-byte bitmap info header followed by 4 x 2 pixels at 4 bytes each gives 40 + 32
            // = 72 bytes.
            Assert.Equal(40 + 4 * 2 * 4, button.Face.Length);
            // Offset 14 of the 40-byte info header is the bit count, so 32 proves the 24-bit
            // source was converted.
            Assert.Equal(32, BitConverter.ToUInt16(button.Face, 14));
            // The first pixel is stored as blue, green, red, alpha, so 0, 0, 255, 255 is opaque
            // red.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, new ArraySegment<byte>(button.Face, 40, 4));
        }

        [Fact]
        public void MaskClearsTheImageAndKeepsTheKeyColour()
        {
            // The new Bitmap has no pixel format given; the background is cleared to magenta and a
            // blue square covers pixels 4 to 11.
            using (Bitmap image = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Magenta);
                    g.FillRectangle(Brushes.Blue, 4, 4, 8, 8);
                }
                using (Bitmap mask = PictureUtil.GetMask(image))
                {
                    // Inside the blue square the mask is opaque black; on the magenta background
                    // it is not.
                    Assert.Equal(unchecked((int)0xff000000), mask.GetPixel(8, 8).ToArgb());
                    Assert.NotEqual(unchecked((int)0xff000000), mask.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
