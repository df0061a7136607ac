/*
 * Converts a raw camera frame byte array into a WPF BitmapImage. The input is read as packed YUYV
 * at 320x240 with two bytes per pixel. It is converted to 24-bit RGB in a GDI+ bitmap through
 * unsafe pointers. That bitmap is encoded as BMP in memory and then loaded into a BitmapImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MelsaNex {
	internal class CameraFrameConverter : IValueConverter {
		#region IValueConverter Members

		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture){

			// A value that is not a byte[] becomes null, and the size check below then turns that
			// into a null image.
			var data = value as byte[];
			return WriteBMPFileFrom8BitYUV(data);
		}

		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture){
			throw new NotSupportedException();
		}

		#endregion

		private unsafe BitmapImage WriteBMPFileFrom8BitYUV(byte[] byteArray){
			var width = 320;
			var height = 240;
			// The frame needs at least 320*240*2 = 153600 bytes. Shorter or null input yields
			// null, and any bytes past that count are ignored.
			if (byteArray == null || byteArray.Length < width * height * 2){
				return null;
			}
			int inputPos = 0;
			int outputPos = 0;
			// Pinning stops the GC from moving the array while raw pointers read from it. The
			// handle is freed after the loop.
			var pinnedArray = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
			IntPtr pointer = pinnedArray.AddrOfPinnedObject();

			// Output rows are assumed to be exactly 320*3 = 960 bytes, so outputPos advances without
			// per-row padding.
			var outputBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			Rectangle area = new Rectangle(0, 0, width, height);
			var outmap = outputBitmap.LockBits(area, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			var outptr = outmap.Scan0;
			for (int i = 0; i < height; i++){
				for (int j = 0; j < width; j += 2){
					// YUYV pairs to RGB points conversion
					byte* pointerAsBytes = (byte*)pointer.ToPointer();
					
					// Each 4-byte group Y0 U Y1 V yields two pixels that share one chroma pair.
					// That is why j steps by 2 while input advances 4 bytes and output advances 6
					// bytes.
					var y0 = pointerAsBytes[inputPos + 0];
					var u = pointerAsBytes[1 + inputPos];
					var y1 = pointerAsBytes[2 + inputPos];
					var v = pointerAsBytes[3 + inputPos];
					inputPos += 4;

					// This is fixed-point math: ">> 16" divides by 65536. For example, with u =
					// 128, (91881*128)>>16 = 179, which cancels the -179 and leaves r0 = y0.
					// Results can fall outside 0-255, which is why clamp is applied.
					var r0 = y0 + (91881 * u >> 16) - 179;
					var g0 = y0 - ((22544 * v + 46793 * u) >> 16) + 135;
					var b0 = y0 + (116129 * v >> 16) - 226;

					var r1 = y1 + (91881 * u >> 16) - 179;
					var g1 = y1 - ((22544 * v + 46793 * u) >> 16) + 135;
					var b1 = y1 + (116129 * v >> 16) - 226;
					
					byte* outputAsBytes = (byte*)outptr.ToPointer();
					outputAsBytes[outputPos + 0] = clamp(r0);
					outputAsBytes[outputPos + 1] = clamp(g0);
					outputAsBytes[outputPos + 2] = clamp(b0);
					outputAsBytes[outputPos + 3] = clamp(r1);
					outputAsBytes[outputPos + 4] = clamp(g1);
					outputAsBytes[outputPos + 5] = clamp(b1);
					outputPos += 6;
				}
			}

			outputBitmap.UnlockBits(outmap);
			pinnedArray.Free();

			BitmapImage result;
			using (var memory = new MemoryStream()){
				outputBitmap.Save(memory, ImageFormat.Bmp);
				memory.Position = 0;
				result = new BitmapImage();
				result.BeginInit();
				result.StreamSource = memory;
				// OnLoad makes EndInit read the whole stream immediately, so the MemoryStream can
				// be disposed when the using block ends.
				result.CacheOption = BitmapCacheOption.OnLoad;
				result.EndInit();
			}
			outputBitmap.Dispose();

			return result;
		}

		/// <summary>
		/// Limits the value to 0-255 before the byte cast, so -20 becomes 0 and 300 becomes 255,
		/// and any fraction is truncated.
		/// </summary>
		private static byte clamp(float input){
			if (input < 0) input = 0;
			if (input > 255) input = 255;
			return (byte) System.Math.Abs(input);
		}
	}
}
