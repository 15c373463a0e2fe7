// Stand-in for Xamarin.Android's Android.Views Surface, SurfaceOrientation and TextureView (Mono.Android):
// the surfaces the camera and the screen recorder draw into. A TextureView is not drawn: its surface
// texture is there as soon as a listener waits for it, at the view's size; a layout request measures it
// at once, at that size.
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3,
	}

	public class Surface : Java.Lang.Object
	{
		internal Android.Media.ImageReader reader;
		internal SurfaceTexture texture;

		internal Surface()
		{
		}

		internal Surface(Android.Media.ImageReader reader)
		{
			this.reader = reader;
		}

		public Surface(SurfaceTexture surfaceTexture)
		{
			texture = surfaceTexture;
		}
	}

	public class TextureView : View
	{
		public interface ISurfaceTextureListener : Android.Runtime.IJavaObject
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}

		ISurfaceTextureListener listener;
		Matrix transform;

		public TextureView(Context context) : base(context)
		{
		}

		public SurfaceTexture SurfaceTexture { get; set; }

		public bool IsAvailable
		{
			get { return SurfaceTexture != null; }
		}

		public ISurfaceTextureListener SurfaceTextureListener
		{
			get { return listener; }
			set
			{
				listener = value;
				if (listener != null && SurfaceTexture == null)
				{
					SurfaceTexture = new SurfaceTexture();
					listener.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
				}
			}
		}

		public void SetTransform(Matrix transform)
		{
			this.transform = transform;
		}

		public static class MeasureSpec
		{
			public static int GetSize(int measureSpec)
			{
				return measureSpec & 0x3fffffff;
			}
		}

		internal int measuredWidth, measuredHeight;

		public void RequestLayout()
		{
			const int exactly = 0x40000000;
			OnMeasure(Width | exactly, Height | exactly);
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			this.measuredWidth = measuredWidth;
			this.measuredHeight = measuredHeight;
		}
	}
}
