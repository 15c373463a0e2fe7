// Stand-in for Xamarin.Android's Android.Graphics Point, RectF, Matrix, SurfaceTexture, ImageFormatType and
// Canvas (Mono.Android), as the camera screen uses them. Views are not drawn here: a Canvas draws nowhere.
using System;

namespace Android.Graphics
{
	public enum ImageFormatType
	{
		Yuv420888 = 35,
		Jpeg = 256,
	}

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float CenterX()
		{
			return (Left + Right) * 0.5f;
		}

		public float CenterY()
		{
			return (Top + Bottom) * 0.5f;
		}

		public void Offset(float dx, float dy)
		{
			Left += dx;
			Right += dx;
			Top += dy;
			Bottom += dy;
		}
	}

	// A 2D affine transform: x' = a*x + b*y + c, y' = d*x + e*y + f.
	public class Matrix : Java.Lang.Object
	{
		public sealed class ScaleToFit : Java.Lang.Object
		{
			public static ScaleToFit Fill { get; } = new ScaleToFit();
		}

		float a = 1, b, c, d, e = 1, f;

		void PostConcat(float na, float nb, float nc, float nd, float ne, float nf)
		{
			float a2 = na * a + nb * d, b2 = na * b + nb * e, c2 = na * c + nb * f + nc;
			float d2 = nd * a + ne * d, e2 = nd * b + ne * e, f2 = nd * c + ne * f + nf;
			a = a2; b = b2; c = c2; d = d2; e = e2; f = f2;
		}

		/// <summary>
		/// The ScaleToFit argument is ignored and each axis is stretched separately, which matches
		/// Android only for Fill. An empty source rect is not checked, where Android returns false.
		/// </summary>
		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
		{
			float sx = (dst.Right - dst.Left) / (src.Right - src.Left);
			float sy = (dst.Bottom - dst.Top) / (src.Bottom - src.Top);
			a = sx; b = 0; c = dst.Left - src.Left * sx;
			d = 0; e = sy; f = dst.Top - src.Top * sy;
			return true;
		}

		public bool PostScale(float sx, float sy, float px, float py)
		{
			PostConcat(sx, 0, px - sx * px, 0, sy, py - sy * py);
			return true;
		}

		public bool PostRotate(float degrees, float px, float py)
		{
			double r = degrees * Math.PI / 180;
			float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
			PostConcat(cos, -sin, px - cos * px + sin * py, sin, cos, py - sin * px - cos * py);
			return true;
		}
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		internal int width, height;

		public void SetDefaultBufferSize(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public void DrawRect(Rect r, Paint paint)
		{
		}
	}
}
