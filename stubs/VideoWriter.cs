using System.IO;
using System.Text;

// A stand-in for OpenCV's video writer: each frame, an 8-bit three-channel Mat, is appended to
// the file as one binary PPM image (P6), its rows turned from BGR to RGB.
namespace cv
{
	internal static unsafe class VideoWriter
	{
		internal static void Append(string fileName, Mat* frame)
		{
			int rows = *(int*)((byte*)frame + 8);
			int cols = *(int*)((byte*)frame + 12);
			byte* data = *(byte**)((byte*)frame + 16);
			int step = **(int**)((byte*)frame + 44);
			using (FileStream file = new FileStream(fileName, FileMode.Append))
			{
				byte[] header = Encoding.ASCII.GetBytes("P6\n" + cols + " " + rows + "\n255\n");
				file.Write(header, 0, header.Length);
				byte[] row = new byte[cols * 3];
				for (int y = 0; y < rows; y++)
				{
					byte* bgr = data + y * step;
					for (int x = 0; x < cols * 3; x += 3)
					{
						row[x] = bgr[x + 2];
						row[x + 1] = bgr[x + 1];
						row[x + 2] = bgr[x];
					}
					file.Write(row, 0, row.Length);
				}
			}
		}
	}
}
