using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MiraTia.Outlook.CmdBar
{
	/// <summary>
	/// Utility class for dealing with IPicture for buttons.
	/// </summary>
	internal class PictureUtil
	{
		/// <summary>
		/// Holds a copy of the clipboard between BackupClipboard and RestoreClipboard; non-null
		/// means a backup is pending and blocks a new one.
		/// </summary>
		private static IDataObject clipboardData;
		/// <summary>
		/// Clipboard format names learned by DetectClipboardFormatName; both stay null until a paste
		/// yields exactly two custom formats of different sizes.
		/// </summary>
		private static string faceFormat;
		private static string maskFormat;

		/// <summary>
		/// Convert image to mask.
		/// </summary>
		/// <param name="image">The Image object to convert</param>
		/// <returns>The processed Image object</returns>
		public static Bitmap GetMask(Bitmap image)
		{
			// The top-left pixel is taken as the transparent key color, so every pixel matching it
			// becomes transparent in the mask.
			Color keyColor = image.GetPixel(0, 0);
			// Create a bitmap that we can draw onto
			Bitmap mask = new Bitmap(image.Width, image.Height);
			// The mask is disposed only on failure; on success ownership passes to the caller.
			try
			{
				using (Graphics maskGraphics = Graphics.FromImage(mask))
				{
					using (ImageAttributes attributes = new ImageAttributes())
					{
						// Pixels equal to the key color are skipped when drawing, so they stay as
						// the bitmap's initial transparent black.
						attributes.SetColorKey(keyColor, keyColor);
	
						// Create a color matrix object  
						// Draw the original image on the mask   
						attributes.SetColorMatrix(new ColorMatrix(new float[][]{
							new float[] {0, 0, 0, 0, 0},
							new float[] {0, 0, 0, 0, 0},
							new float[] {0, 0, 0, 0, 0},
							new float[] {-1, -1, -1, 0, 0 },
							new float[] {1, 1, 1, 1, 1}}));
						// The matrix zeroes the source RGB and sets each channel to 1 - alpha,
						// with alpha forced to 1; an opaque pixel becomes opaque black
						// (0xff000000), which GetMaskDIImageBytes reads as a cleared mask bit.
						maskGraphics.DrawImage(image,
				   			new Rectangle(0, 0, image.Width, image.Height),
				   			0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
					}
				}
			}
			catch
			{
				mask.Dispose();
				throw;
			}
			
			return mask;
		}


		/// <summary>
		/// Get the IPictureDisp equialent for the specified image
		/// </summary>
		/// <param name="image">The image to get the face</param>
		/// <param name="face">output of image</param>
		/// <param name="mask">output of mask</param>
		public static void GetIPictureDisp(Bitmap image, out object face, out object mask)
		{
			// The face is converted from the image as given; only the mask goes through GetMask.
			face = PictureUtilAxHost.GetIPictureDisp(image);
			// The temporary mask bitmap is disposed once its picture object exists.
			using (Bitmap maskImage = GetMask(image))
			{
				mask = PictureUtilAxHost.GetIPictureDisp(maskImage);
			}			
		}

		public static bool CanPasteMaskImage()
		{
			// Custom face and mask formats can only be used after DetectClipboardFormatName has
			// learned both names.
			return faceFormat != null;
		}

		// This must be called right after clipboard paste with mask image, otherwise the clipboard will be broken.
		public static void DetectClipboardFormatName()
		{
			// Reads whatever a paste left on the clipboard and looks for the two private image
			// formats carried beside the standard bitmap formats.
			IDataObject data = Clipboard.GetDataObject();

			List<string> strFormats = new List<string>();
			List<long> formatSizes = new List<long>();
			
			foreach (string strFormat in data.GetFormats(false))
			{
				// Standard bitmap formats are skipped so only the private formats are counted.
				if (strFormat != "Bitmap" && strFormat != "Format17" && strFormat != "DeviceIndependentBitmap")
				{
					// Only formats whose data comes back as a MemoryStream are counted; others are
					// ignored.
					MemoryStream ms = data.GetData(strFormat, false) as MemoryStream;
					if (ms != null)
					{
						strFormats.Add(strFormat);
						formatSizes.Add(ms.Length);
					}
				}
			}

			// Detection needs exactly two formats of different sizes; otherwise the earlier names,
			// possibly null, are kept.
			if (strFormats.Count == 2 && formatSizes[0] != formatSizes[1])
			{
				// The larger stream is taken as the face: a 32-bit face is bigger than a 1-bit
				// mask of the same size.
				if (formatSizes[0] > formatSizes[1])
				{
					faceFormat = strFormats[0];
					maskFormat = strFormats[1];
				}
				else 
				{
					faceFormat = strFormats[1];
					maskFormat = strFormats[0];
				}
			}
		}

		/// <summary>
		/// Wraps the bytes in a MemoryStream handed to the DataObject, which keeps reading it after
		/// this returns.
		/// </summary>
		static Stream BytesToStream(byte[] data)
		{
			// note: do not close the stream, otherwise its data is lost
			return new MemoryStream(data);
		}

		/// <summary>
		/// Puts the image on the clipboard, as face and mask in the detected formats when known, or
		/// as a plain bitmap otherwise.
		/// </summary>
		public static void PasteImage(Bitmap image)
		{
			DataObject pasteData = new DataObject();
			if (CanPasteMaskImage())
			{
				pasteData.SetData(faceFormat, false, BytesToStream(GetDIImageBytes(image)));
				using (Bitmap maskImage = GetMask(image))
				{
					pasteData.SetData(maskFormat, false, BytesToStream(GetMaskDIImageBytes(maskImage)));
				}
			}
			else
			{
				pasteData.SetImage(image);
			}
			
			// OL2k3 bug: clipboard contents cannot be reset once paste failed, OL2k7 does not have tihs problem.
			try
			{
				// The clipboard can be held by another process, so setting it may throw
				// ExternalException.
				Clipboard.SetDataObject(pasteData);
			}
			catch(System.Runtime.InteropServices.ExternalException)
			{
                try
                {
				    // A failed set is followed by a clear so stale content is not pasted; a failed
				    // clear is ignored too.
				    Clipboard.Clear();
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
               }
			}
		}

        /// <summary>
        /// Gives a button the image as its face: as picture and mask where the control takes them,
        /// otherwise pasted through the clipboard, whose content is put back afterwards.
        /// </summary>
        public static void SetButtonFace(Microsoft.Office.Core.CommandBarButton button, Bitmap image, bool supportPicture)
        {
            if (supportPicture)
            {
                object face, mask;
                GetIPictureDisp(image, out face, out mask);
                button.Picture = (stdole.IPictureDisp)face;
                button.Mask = (stdole.IPictureDisp)mask;
                return;
            }

            BackupClipboard();
            try
            {
                bool formatsKnown = CanPasteMaskImage();
                PasteImage(image);
                button.PasteFace();
                if (!formatsKnown)
                {
                    DetectClipboardFormatName();
                }
            }
            finally
            {
                RestoreClipboard();
            }
        }

        #region clipboard

        /// <summary>
        /// Copies every clipboard format into a new DataObject so RestoreClipboard can put it back
        /// after the image paste.
        /// </summary>
        public static void BackupClipboard()
        {
            // NOTE: if all ExternalException are caught, the value of clipboardData is unknown...
            if (clipboardData != null)
            {
                // assert: a previous RestoreClipboard call failed to restore the clipboard.
                return;
            }

            // Assigned before the copy, so an exception while copying leaves a partial backup that
            // still blocks later backups.
            clipboardData = new DataObject();
            IDataObject data = Clipboard.GetDataObject();
            foreach (string strFormat in data.GetFormats(false))
            {
                clipboardData.SetData(strFormat, false, data.GetData(strFormat, false));
            }
        }

        /// <summary>
        /// Puts the backup back, or clears the clipboard when none exists; clipboard errors are
        /// swallowed.
        /// </summary>
        public static void RestoreClipboard()
        {
            if (clipboardData != null)
            {
                try
                {
                    // The second argument keeps the data on the clipboard after the process exits.
                    Clipboard.SetDataObject(clipboardData, true);
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                    try
                    {
                        Clipboard.Clear();
                    }
                    catch (System.Runtime.InteropServices.ExternalException)
                    {
                    }
                }
                // Cleared even when restoring failed, so the next BackupClipboard takes a fresh
                // copy.
                clipboardData = null;
            }
            else
            {
                try
                {
                    Clipboard.Clear();
                }
                catch (System.Runtime.InteropServices.ExternalException)
                {
                }
            }
        }

        #endregion // clipboard

        /// <summary>
        /// Builds a bottom-up 32-bit DIB: a 40-byte BITMAPINFOHEADER, then the rows from last to
        /// first.
        /// </summary>
        private static byte[] GetDIImageBytes(Bitmap image)
        {
            // The pixels are read as 32bpp ARGB whatever the image's own format, as the header says.
            BitmapData lockedImage = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        writer.Write((uint)40);
                        writer.Write(lockedImage.Width);
                        writer.Write(lockedImage.Height);
                        writer.Write((ushort)1);
                        // One plane and 32 bits per pixel, with no compression and size zero in
                        // the next two fields.
                        writer.Write((ushort)32);
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                        // The resolutions are written as ints, as in the mask writer.
                        writer.Write((int)image.HorizontalResolution);
                        writer.Write((int)image.VerticalResolution);
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                        byte[] imageData = new byte[lockedImage.Stride];
                        // Rows are written bottom first because a positive height in the header
                        // means a bottom-up DIB.
                        for (int i = lockedImage.Height - 1; i >= 0; i--)
                        {
                            // The pointer is computed in 64 bits, so it holds in a 64-bit process.
                            Marshal.Copy((IntPtr)((long)lockedImage.Scan0 + lockedImage.Stride * i), imageData, 0, imageData.Length);
                            writer.Write(imageData);
                        }
                        return ms.ToArray();
                    }
                }
            }
            finally
            {
                image.UnlockBits(lockedImage);
            }
        }

        /// <summary>
        /// Builds a bottom-up 1-bit DIB with a two-entry color table; pixels must be 4 bytes each,
        /// as GetMask produces.
        /// </summary>
        private static byte[] GetMaskDIImageBytes(Bitmap image)
        {
            BitmapData lockedImage = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        writer.Write((uint)40);
                        writer.Write(lockedImage.Width);
                        writer.Write(lockedImage.Height);
                        writer.Write((ushort)1);
                        // One bit per pixel; the header is followed by palette entries 0 and 1.
                        writer.Write((ushort)1);
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                        writer.Write((int)image.HorizontalResolution);
                        writer.Write((int)image.VerticalResolution);
                        writer.Write((uint)0);
                        writer.Write((uint)0);
                        writer.Write((uint)0xff000000);
                        writer.Write((uint)0xffffffff);
                        // Rows are padded to a multiple of 32 bits, as DIB rows need; a width of
                        // 20 gives 32 bits, 4 bytes per row.
                        BitArray scanLine = new BitArray((lockedImage.Width + 31) & ~31);
                        byte[] buffer = new byte[scanLine.Length / 8];
                        for (int y = lockedImage.Height - 1; y >= 0; y--)
                        {
                            for (int x = 0; x < lockedImage.Width; x++)
                            {
                                // Each pixel is read as a 32-bit value at x * 4 within the row.
                                uint pixel = (uint)Marshal.ReadInt32((IntPtr)((long)lockedImage.Scan0 + lockedImage.Stride * y + x * 4));
                                // Opaque black, the masked area, gives 0 and the rest 1; the bit
                                // index is reversed within each byte because BitArray.CopyTo puts
                                // bit 0 in the low bit but DIB pixels start at the high bit, so x
                                // = 0 goes to index 7.
                                scanLine[(x & ~7) | (7 - (x & 7))] = (pixel != 0xff000000);
                            }
                            // The padding bits are never written and keep their first value, which
                            // is false.
                            scanLine.CopyTo(buffer, 0);
                            writer.Write(buffer);
                        }
                        return ms.ToArray();
                    }
                }
            }
            finally
            {
                image.UnlockBits(lockedImage);
            }
        }

        /// <summary>
        /// Helper class to workaround the protected AxHost.PictureDispConverter class
        /// </summary>
        private sealed class PictureUtilAxHost : AxHost
        {
            /// <summary>
            /// Deriving from AxHost gives access to its protected static
            /// GetIPictureDispFromPicture; the instance is never created.
            /// </summary>
            private PictureUtilAxHost() : base(null)
            {
                // Don't let anyone instantiate this class
            }

            /// <summary>
            /// Get the IPictureDisp equialent for the specified image
            /// </summary>
            /// <param name="image">The image to get the IPictureDisp for</param>
            public static object GetIPictureDisp(Image image)
            {
                return AxHost.GetIPictureDispFromPicture(image);
            }
        }
    }
}
