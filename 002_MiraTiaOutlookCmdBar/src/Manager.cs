using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using IOutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace MiraTia.Outlook.CmdBar
{
	public delegate void ButtonClickEvent();

	/// <summary>
	/// Main object for managing CommandBars in Outlook
	/// </summary>
	public sealed class Manager : IDisposable
	{
		/// <summary>
		/// Maps each inspector to its window handle; IntPtr.Zero means the window did not exist yet
		/// and objects are created later in Activate.
		/// </summary>
		private readonly Dictionary<Inspector, IntPtr> inspectors = new Dictionary<Inspector, IntPtr>();
		private readonly List<IOLObject> olObjects = new List<IOLObject>();
		
		/// <summary>
		/// Captures the UI thread's context; the Manager must be created on that thread for Send to
		/// run clicks there.
		/// </summary>
		private readonly WindowsFormsSynchronizationContext syncContext = new WindowsFormsSynchronizationContext();

		/// <summary>
		/// Create a new CommandBar
		/// </summary>
		/// <param name="name">The name of the CommandBar</param>
		/// <param name="position">Where to position the CommandBar</param>
		/// <returns>An OLCommandBar object with which to manage the CommandBar</returns>
		public OLCommandBar AddCommandBar(string name, MsoBarPosition position)
		{
			OLCommandBar obj = new OLCommandBar(name, position);
			olObjects.Add(obj);
			return obj;
		}

		/// <summary>
		/// Create a new CommandBar button and provide event handling
		/// </summary>
		public OLMenuButton AddMenuButton(
			string caption, string tag, int parentId, int position, bool beginGroup, 
			MsoButtonStyle style, MsoButtonState state, bool visible, bool enabled,
			System.Drawing.Bitmap image, ButtonClickEvent click)
		{
			OLMenuButton obj = new OLMenuButton(
				caption, tag, parentId, position, beginGroup, style,
				state, visible, enabled, image, click);
			
			olObjects.Add(obj);
			return obj;
        }

        /// <summary>
		/// Create a new menu popup
		/// </summary>
		public OLMenuPopup AddMenuPopup(
			string caption, string tag, int parentId, int position, bool beginGroup,
			bool visible, bool enabled)
		{
			OLMenuPopup obj = new OLMenuPopup(
				caption, tag, parentId, position, beginGroup,
				visible, enabled);

			olObjects.Add(obj);
			return obj;
        }

        public void NewInspector(Inspector inspector, IntPtr windowHandle)
        {
			// Add throws for an inspector that is already registered; the handle is recorded even
			// when zero.
			inspectors.Add(inspector, windowHandle);
            // With no window yet, creation waits for the first Activate with a real handle.
            if (windowHandle != IntPtr.Zero)
            {
                foreach (IOLObject olObject in olObjects)
                {
                    olObject.NewInspector(inspector, null);
                }
            }
        }

		public void Activate(Inspector inspector, IntPtr windowHandle)
        {
			// Activation without a window handle is ignored, including the delayed creation.
			if (windowHandle == IntPtr.Zero)
			{
				return;
			}

			IntPtr oldWindowHandle;
			if (inspectors.TryGetValue(inspector, out oldWindowHandle))
			{
				// The first activation with a handle creates the controls NewInspector skipped,
				// and stores the handle so this happens once.
				if (oldWindowHandle == IntPtr.Zero)
				{
					inspectors[inspector] = windowHandle;
					foreach (IOLObject olObject in olObjects)
                    {
						olObject.NewInspector(inspector, null);
					}
				}

				foreach (IOLObject olObject in olObjects)
				{
					olObject.Activate(inspector);
				}
			}
		}

		public void Deactivate(Inspector inspector)
        {
			// Only inspectors whose objects were created are passed on: one still waiting for its
			// window has none.
			IntPtr windowHandle;
			if (inspectors.TryGetValue(inspector, out windowHandle) && windowHandle != IntPtr.Zero)
			{
				foreach (IOLObject olObject in olObjects)
				{
					olObject.Deactivate(inspector);
				}
			}
		}

		public void Close(Inspector inspector)
		{
			// As in Deactivate, an inspector still waiting for its window has nothing to close. The
			// inspector is then forgotten, so the same object can be registered again.
			IntPtr windowHandle;
			if (inspectors.TryGetValue(inspector, out windowHandle) && windowHandle != IntPtr.Zero)
			{
				foreach (IOLObject olObject in olObjects)
				{
					olObject.Close(inspector);
				}
			}
			inspectors.Remove(inspector);
		}

		/// <summary>
		/// Wraps a click handler so it runs synchronously on the thread of the captured context.
		/// </summary>
		public ButtonClickEvent MakeSTAButtonClickEventCall(ButtonClickEvent click)
		{
			return new STAButtonClickEventCall(syncContext, click).DoClick;
		}

		/// <summary>
		/// Clean up any resources used
		/// </summary>
		public void Dispose()
		{
            // The context is disposed here; wrappers made earlier still hold it.
            this.syncContext.Dispose();
			GC.SuppressFinalize(this);
		}

	}

	internal class STAButtonClickEventCall
	{
		private readonly System.Threading.SynchronizationContext syncContext;
		private ButtonClickEvent clickHandlers;

		/// <summary>
		/// Compare-and-swap keeps add and remove atomic without a lock: the loop retries until no
		/// other thread changed clickHandlers in between.
		/// </summary>
		private event ButtonClickEvent click
		{
			add
			{
				ButtonClickEvent ov, v = this.clickHandlers;
				do
				{
					ov = v;
					// THREADSAFE: Note that value is allowed to be null, which means that
					// it is possible that the event is reset to null in the first place.
					// The interlocked logic supports this.
					ButtonClickEvent clickCombined = (ButtonClickEvent)Delegate.Combine(ov, value);
					v = System.Threading.Interlocked.CompareExchange(ref clickHandlers, clickCombined, ov);
				}
				while (v != ov);
			}

			remove
			{
				ButtonClickEvent ov, v = this.clickHandlers;
				do
				{
					ov = v;
					// THREADSAFE: Note that value is allowed to be null, which means that
					// it is possible that the event is reset to null in the first place.
					// The interlocked logic supports this.
					ButtonClickEvent clickRemoved = (ButtonClickEvent)Delegate.Remove(ov, value);
					v = System.Threading.Interlocked.CompareExchange(ref clickHandlers, clickRemoved, ov);
				}
				while (v != ov);
			}
		}

		public STAButtonClickEventCall(System.Threading.SynchronizationContext syncContext, ButtonClickEvent click)
		{
			this.syncContext = syncContext;
			this.click += click;
		}

		public void DoClick()
		{
			// Send blocks until the handler has run on the UI thread, so exceptions and ordering
			// follow the caller.
			syncContext.Send(this.DoClickCallback, null);
		}

		private void DoClickCallback(object state)
		{
			// The field is read twice; a concurrent removal between the check and the call would
			// leave a null.
			if (this.clickHandlers != null)
			{
				this.clickHandlers();
			}
		}
	}
}
