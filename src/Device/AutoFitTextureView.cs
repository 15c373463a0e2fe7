/*
 * A TextureView that shrinks its measured size to fit a given width:height ratio inside the space
 * offered. With no ratio set, it keeps the offered size.
 */
using Android.Content;
using Android.Views;

namespace VelroRa.Device
{
	//指定した縦横比で自分の大きさを決めるTextureView（カメラプレビュー用）
	public class AutoFitTextureView : TextureView
	{
		private int ratioWidth = 0;
		private int ratioHeight = 0;

		public AutoFitTextureView(Context context) : base(context)
		{
		}

		public void SetAspectRatio(int width, int height)
		{
			ratioWidth = width;
			ratioHeight = height;
			RequestLayout();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			if (0 == ratioWidth || 0 == ratioHeight)
			{
				SetMeasuredDimension(width, height);
			}
			else if (width < (float)height * ratioWidth / ratioHeight)
			{
				// For example, 1080x1920 offered with ratio 3:4: 1080 < 1440, so the view measures
				// 1080 by 1080*4/3 = 1440. Integer division rounds down.
				SetMeasuredDimension(width, width * ratioHeight / ratioWidth);
			}
			else
			{
				SetMeasuredDimension(height * ratioWidth / ratioHeight, height);
			}
		}
	}
}
