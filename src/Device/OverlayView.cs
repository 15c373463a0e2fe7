/*
 * Draws a white scan frame and, under it, one square per page: yellow when read, dark grey
 * otherwise.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace VelroRa.Device
{
	//カメラプレビューの上に読み取り枠と読み取り済みページを描く
	public class OverlayView : View
	{
		private Rect frame;
		private bool[] progress = new bool[0];
		private Paint framePaint = new Paint();
		private Paint readPaint = new Paint();
		private Paint unreadPaint = new Paint();

		public OverlayView(Context context, Rect frame) : base(context)
		{
			this.frame = frame;
			framePaint.Color = Color.White;
			framePaint.SetStyle(Paint.Style.Stroke);
			framePaint.StrokeWidth = 4;
			readPaint.Color = Color.Yellow;
			readPaint.SetStyle(Paint.Style.Fill);
			unreadPaint.Color = Color.DarkGray;
			unreadPaint.SetStyle(Paint.Style.Fill);
		}

		//ページ毎の読み取り状況（カメラのスレッドから呼ばれる）
		public void SetProgress(bool[] progress)
		{
			this.progress = progress;
			// PostInvalidate may be called off the UI thread; it schedules OnDraw there, so the
			// new array shows on the next draw.
			PostInvalidate();
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);
			canvas.DrawRect(frame, framePaint);
			//枠の下にページ数分の四角を並べる
			int n = progress.Length;
			if (n == 0)
				return;
			// For example, a 600-wide, 400-high frame with 3 pages: w = 200 and size = min(200,
			// 50) = 50. Squares start 75 into each slot and 25 below the frame.
			int w = (frame.Right - frame.Left) / n;
			int size = System.Math.Min(w, (frame.Bottom - frame.Top) / 8);
			for (int i = 0; i < n; i++)
			{
				int x = frame.Left + w * i + (w - size) / 2;
				int y = frame.Bottom + size / 2;
				canvas.DrawRect(new Rect(x, y, x + size, y + size), progress[i] ? readPaint : unreadPaint);
			}
		}
	}
}
