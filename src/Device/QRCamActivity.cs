/*
 * Scans QR codes with the rear camera and hands the result back through static delegates. The
 * activity hosts QRCamFragment. On resume, the fragment starts a background thread and opens the
 * camera, at once or when the texture surface is ready. It then feeds a preview session into both
 * a TextureView and a YUV ImageReader. Each frame's luminance plane goes to QRCodeUtil, which
 * reports multi-page progress and the final data. A semaphore pairs each camera open with its
 * state callback. Failures report a null result with a string resource ID, then finish the
 * activity.
 */
using System;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Content;
using Android.Content.PM;

using Com.Google.Zxing;
using Com.Google.Zxing.Common;
using System.Collections.Generic;
using Android.Hardware.Camera2;
using Android.Media;
using Java.Util.Concurrent;
using Java.Util;

namespace VelroRa.Device
{
	//QRコード読み取りのActivity（QRCamFragmentを載せる）
	[Activity(Label = "QRCamActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class QRCamActivity : FragmentActivity
	{
		//読み取り結果（QRCodeUtil.Scanが設定）
		public static QRCodeScanResult ScanCompletedHandler;
		//Activity終了通知（QRCodeUtil.Scanが設定）
		public static Action ActivityFinishedHandler;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Replace puts the scanning fragment into the activity's root content view.
			SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, new QRCamFragment()).Commit();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// This runs on every destroy, including after Finish from the close button, an error
			// path or a completed scan.
			ActivityFinishedHandler?.Invoke();
		}
	}

	internal class QRCamFragment : Android.Support.V4.App.Fragment, View.IOnClickListener
	{
		/// <summary>
		/// Toasts must be shown on the UI thread. ShowToast posts this runnable there because
		/// decode results can arrive on the background camera thread.
		/// </summary>
		private class ShowToastRunnable : Java.Lang.Object, Java.Lang.IRunnable
		{
			private int stringID;
			private Context context;

			public ShowToastRunnable(Context context, int stringID)
			{
				this.context = context;
				this.stringID = stringID;
			}

			public void Run()
			{
				Toast.MakeText(context, stringID, ToastLength.Short).Show();
			}
		}

		/// <summary>
		/// Set by QRCamStateCallback when the device opens, and cleared on close, disconnect or
		/// error.
		/// </summary>
		public CameraDevice cameraDevice;
		private FrameLayout layout;
		private AutoFitTextureView textureView;
		public OverlayView overlayView;

		/// <summary>
		/// True when the sensor's axes are rotated 90° from the display. Read by the frame listener
		/// when building the luminance source.
		/// </summary>
		public bool swappedDimensions;
		private Size previewSize;
		private ImageReader imageReader;
		public CaptureRequest.Builder previewRequestBuilder;
		public CaptureRequest previewRequest;
		public CameraCaptureSession captureSession;

		// An additional thread for running tasks that shouldn't block the UI.
		private HandlerThread backgroundThread;
		/// <summary>
		/// Camera callbacks and ImageReader frames are delivered on this handler, so it must exist
		/// before OpenCamera runs.
		/// </summary>
		public Handler backgroundHandler;
		private string cameraId = "";

		/// <summary>
		/// A <see cref="Semaphore"/> to prevent the app from exiting before closing the camera.
		/// </summary>
		public Semaphore cameraOpenCloseLock = new Semaphore(1);


		/// <summary>
		/// Shared with QRCamImageAvailableListener, which decodes every frame through it.
		/// </summary>
		public QRCodeUtil decoder = new QRCodeUtil();



		public void ShowToast(int stringID)
		{
			// When the fragment is detached, Activity is null and the message is dropped.
			if (Activity != null)
			{
				Activity.RunOnUiThread(new ShowToastRunnable(Activity.ApplicationContext, stringID));
			}
		}


		// The onCreate function is called when the Fragment is created.
		// All we do is initiate our parent.
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		// The onCreateView function is a function that is specific to fragments so it isn't in the regular life cycle.
		// What it does is things that need to be done when the fragment's view is created.
		// We'll inflate our layout to the view using the inflater.
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager attaches the returned view
			// itself.
			layout = (FrameLayout)inflater.Inflate(Resource.Layout.qrlayout, container, false);
			return layout;
		}


		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			// FrameLayout draws later children on top, so the close button added after the texture
			// view sits over the preview.
			textureView = new AutoFitTextureView(Activity.ApplicationContext);
			textureView.LayoutParameters = new FrameLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent);
			layout.AddView(textureView);

			var backButton = new ImageButton(Activity.ApplicationContext);
			var u = Game1.instance.util;
			var buttonSize = (int)u.DPtoPix(u.iconDP);
			// A square icon-sized button pinned to the right, with the same margin on all sides.
			var lp = new FrameLayout.LayoutParams(buttonSize, buttonSize, GravityFlags.Right);
			var margin = (int)u.marginPX;
			lp.SetMargins(margin, margin, margin, margin);
			backButton.LayoutParameters = lp;
			backButton.SetImageResource(Resource.Drawable.close);
			backButton.SetScaleType(ImageView.ScaleType.FitCenter);
			backButton.SetPadding(0, 0, 0, 0);
			backButton.SetBackgroundColor(Color.Transparent);
			backButton.SetOnClickListener(this);
			layout.AddView(backButton);
		}


		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
		}

		public override void OnResume()
		{
			base.OnResume();
			// The thread is started first because OpenCamera passes backgroundHandler to the
			// camera and the ImageReader. If the surface is not ready, the listener calls
			// OpenCamera later with the real size.
			StartBackgroundThread();

			if (textureView.IsAvailable)
				OpenCamera(textureView.Width, textureView.Height);
			else
				textureView.SurfaceTextureListener = new PreviewSurfaceTextureListener(this);
		}

		public override void OnPause()
		{
			// The camera is closed before the thread stops, because its callbacks run on that
			// thread's handler.
			CloseCamera();
			StopBackgroundThread();
			base.OnPause();
		}

		public void OnClick(View v)
		{
			// Finishing reports no scan result. Only ActivityFinishedHandler fires, from
			// OnDestroy.
			Activity.Finish();
		}


		/// <summary>
		/// Given <paramref name="choices"/> of <paramref name="Size"/>s supported by a camera, chooses the smallest one whose
		/// width and height are at least as large as the respective requested values, and whose aspect ratio matches with the
		/// specified value.
		/// </summary>
		/// <param name="choices">The list of sizes that the camera supports for the intended output class</param>
		/// <param name="textureViewWidth">The width of the texture view relative to sensor coordinate</param>
		/// <param name="textureViewHeight">The height of the texture view relative to sensor coordinate</param>
		/// <param name="maxWidth">The maximum width that can be choosen</param>
		/// <param name="maxHeight">The maximum height that can be choosen</param>
		/// <param name="aspectRatio">The aspect ratio</param>
		/// <returns>The optimal <code>Size</code>, or an arbitrary one if none were big enough</returns>
		private static Size ChooseOptimalSize(Size[] choices, int textureViewWidth, int textureViewHeight, int maxWidth, int maxHeight, Size aspectRatio)
		{
			// Collect the supported resolutions that are at least as big as the preview Surface
			var bigEnough = new List<Size>();
			// The aspect test uses integer division. With aspect 4032x3024, 1440x1080 passes
			// (1440*3024/4032 = 1080) and 1920x1080 fails (gives 1440). For a 1080x1920 view,
			// 1440x1080 is too small, so it would be picked only if no matching size is big
			// enough.
			var tooSmall = new List<Size>();
			int w = aspectRatio.Width;
			int h = aspectRatio.Height;
			foreach (var option in choices)
			{
				if (option.Width <= maxWidth && option.Height <= maxHeight &&
					option.Height == option.Width * h / w)
				{
					if (option.Width >= textureViewWidth && option.Height >= textureViewHeight)
					{
						bigEnough.Add(option);
					}
					else
					{
						tooSmall.Add(option);
					}
				}
			}

			// Pick the smallest of those big enough. If there is no one big enough, pick the
			// largest of those not big enough.
			if (bigEnough.Count > 0)
				return (Size)Collections.Min(bigEnough, new CompareSizesByArea());
			else if (tooSmall.Count > 0)
				return (Size)Collections.Max(tooSmall, new CompareSizesByArea());
			else
			{
				Log.Error("QRCam", "Couldn't find any suitable preview size");
				return choices[0];
			}
		}

		private void SetupCameraOutputs(int width, int height)
		{
			var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Context.CameraService);
			try
			{
				// Choose Rear Camera.
				foreach (var cid in manager.GetCameraIdList())
				{
					// The first camera that is not front-facing is taken. A camera with no facing
					// value also qualifies.
					var characteristics = manager.GetCameraCharacteristics(cid);
					var facing = (Java.Lang.Integer)characteristics.Get(CameraCharacteristics.LensFacing);
					if (facing == null || facing != Java.Lang.Integer.ValueOf((int)LensFacing.Front))
					{
						cameraId = cid;
						break;
					}
				}
				var characteristics2 = manager.GetCameraCharacteristics(cameraId);
				var map = (Android.Hardware.Camera2.Params.StreamConfigurationMap)characteristics2.Get(
					CameraCharacteristics.ScalerStreamConfigurationMap);
				if (map == null)
				{
					// With no stream map, no output size can be chosen, so a null result is
					// reported and the screen closes.
					QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_unfound);
					Activity.Finish();
					return;
				}

				// For still image captures, we use the largest available size.
				var sizes = map.GetOutputSizes((int)ImageFormatType.Jpeg);
				// The decode stream is a quarter of the largest JPEG size in each dimension, e.g.
				// 4032x3024 gives 1008x756. maxImages is 1, so each image must be closed before
				// the next can be acquired.
				var largest = (Size)Collections.Max(Arrays.AsList(sizes), new CompareSizesByArea());
				imageReader = ImageReader.NewInstance(largest.Width / 4, largest.Height / 4,
					ImageFormatType.Yuv420888, 1);
				imageReader.SetOnImageAvailableListener(new QRCamImageAvailableListener(this), backgroundHandler);

				// Find out if we need to swap dimension to get the preview size relative to sensor
				// coordinate.
				var displayRotation = Activity.WindowManager.DefaultDisplay.Rotation;
				var sensorOrientation = (int)characteristics2.Get(CameraCharacteristics.SensorOrientation);
				switch (displayRotation)
				{
					case SurfaceOrientation.Rotation0:
					case SurfaceOrientation.Rotation180:
						// A portrait-held display with a sensor mounted at 90° or 270° needs width
						// and height swapped to match sensor coordinates. The reverse holds for
						// landscape rotations.
						if (sensorOrientation == 90 || sensorOrientation == 270)
						{
							swappedDimensions = true;
						}
						break;
					case SurfaceOrientation.Rotation90:
					case SurfaceOrientation.Rotation270:
						if (sensorOrientation == 0 || sensorOrientation == 180)
						{
							swappedDimensions = true;
						}
						break;
				}
				Point dispSize = new Point();
				Activity.WindowManager.DefaultDisplay.GetSize(dispSize);
				int x = width;
				int y = height;
				int maxPreviewWidth = dispSize.X;
				int maxPreviewHeight = dispSize.Y;

				if (swappedDimensions)
				{
					x = height;
					y = width;
					maxPreviewWidth = dispSize.Y;
					maxPreviewHeight = dispSize.X;
				}

				// The preview keeps the largest JPEG size's aspect ratio and is capped at the
				// display size, both expressed in sensor orientation.
				previewSize = ChooseOptimalSize(map.GetOutputSizes(Java.Lang.Class.FromType(typeof(SurfaceTexture))),
					x, y, maxPreviewWidth, maxPreviewHeight, largest);

				if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
				{
					textureView.SetAspectRatio(previewSize.Width, previewSize.Height);
				}
				else
				{
					// In portrait, the view's ratio is height over width, because preview sizes
					// are given in the sensor's landscape orientation.
					textureView.SetAspectRatio(previewSize.Height, previewSize.Width);
				}

				var u = Game1.instance.util;
				var cx = (int)u.screenWidthPX / 2;
				var cy = (int)u.screenHeightPX / 2;
				var frame = (int)u.screenWidthPX / 3;
				// A centered square whose half-side is a third of the screen width. At 1080 wide,
				// cx is 540 and the frame spans 180 to 900 horizontally.
				var rect = new Rect(cx - frame, cy - frame, cx + frame, cy + frame);
				overlayView = new OverlayView(Microsoft.Xna.Framework.Game.Activity.ApplicationContext, rect);
				layout.AddView(overlayView);

			}
			catch (CameraAccessException ex)
			{
			}
			catch (Java.Lang.NullPointerException ex)
			{
			}
		}


		public void OpenCamera(int width, int height)
		{
			// Without camera permission, the scan ends at once with the camera_outdated message.
			if ((int)ContextCompat.CheckSelfPermission(Activity.ApplicationContext, Android.Manifest.Permission.Camera) != (int)Permission.Granted)
			{
				QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_outdated);
				Activity.Finish();
				return;
			}
			SetupCameraOutputs(width, height);
			ConfigureTransform(width, height);
			var manager = (CameraManager)Android.App.Application.Context.GetSystemService(Context.CameraService);
			try
			{
				// The permit is held until QRCamStateCallback releases it. The wait is at most
				// 2500 microseconds, i.e. 2.5 ms, before reporting camera_unfound.
				if (!cameraOpenCloseLock.TryAcquire(2500, TimeUnit.Microseconds))
				{
					QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_unfound);
					Activity.Finish();
					return;
				}
				manager.OpenCamera(cameraId, new QRCamStateCallback(this), backgroundHandler);
			}
			catch (CameraAccessException ex)
			{
				// No state callback will come after this failure, so the permit is returned here.
				cameraOpenCloseLock.Release();
			}
			catch (Java.Lang.InterruptedException)
			{
				QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_unfound);
				Activity.Finish();
			}
		}

		public void CloseCamera()
		{
			try
			{
				// Blocks until any pending open has released the permit, so the device is never
				// closed while an open is still in flight.
				cameraOpenCloseLock.Acquire();
				if (null != cameraDevice)
				{
					cameraDevice.Close();
					cameraDevice = null;
				}
				if (null != imageReader)
				{
					imageReader.Close();
					imageReader = null;
				}
			}
			catch (Java.Lang.InterruptedException ie)
			{
			}
			finally
			{
				cameraOpenCloseLock.Release();
			}
		}

		private void StartBackgroundThread()
		{
			backgroundThread = new HandlerThread("QRCam");
			backgroundThread.Start();
			backgroundHandler = new Handler(backgroundThread.Looper);
		}

		private void StopBackgroundThread()
		{
			// QuitSafely lets already-queued messages finish, and Join waits for the thread to
			// exit before the handler is dropped.
			backgroundThread.QuitSafely();
			try
			{
				backgroundThread.Join();
				backgroundThread = null;
				backgroundHandler = null;
			}
			catch (Java.Lang.InterruptedException e)
			{
			}
		}

		public void CreateCameraPreviewSession()
		{
			try
			{
				var texture = textureView.SurfaceTexture;
				if (texture == null)
				{
					QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_cannot_user);
					Activity.Finish();
					return;
				}

				// We configure the size of default buffer to be the size of camera preview we want.
				texture.SetDefaultBufferSize(previewSize.Height, previewSize.Width);

				// This is the output Surface we need to start preview.
				var surface = new Surface(texture);

				// We set up a CaptureRequest.Builder with the output Surface.
				previewRequestBuilder = cameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
				previewRequestBuilder.AddTarget(surface);
				// Both targets get every preview frame, so the screen shows the preview while the
				// ImageReader receives the same frames for decoding.
				previewRequestBuilder.AddTarget(imageReader.Surface);

				// Here, we create a CameraCaptureSession for camera preview.
				var surfaces = new List<Surface>();
				surfaces.Add(surface);
				surfaces.Add(imageReader.Surface);
				// A null handler means session callbacks use the calling thread's looper. That is
				// the background thread when this is called from QRCamStateCallback.OnOpened.
				cameraDevice.CreateCaptureSession(surfaces,
					new QRCamCaptureStateCallback(this), null);
			}
			catch (CameraAccessException ex)
			{
			}
		}

		public void ConfigureTransform(int viewWidth, int viewHeight)
		{
			if (null == textureView || null == previewSize || null == Activity)
				return;
			// For Rotation90 (value 1) the buffer is rotated by 90*(1-2) = -90°, and for
			// Rotation270 it is rotated by +90°. Rotation0 leaves the identity matrix.
			var rotation = (int)Activity.WindowManager.DefaultDisplay.Rotation;  // windowRotation
			Matrix matrix = new Matrix();
			RectF viewRect = new RectF(0, 0, viewWidth, viewHeight);
			RectF bufferRect = new RectF(0, 0, previewSize.Height, previewSize.Width);
			float centerX = viewRect.CenterX();
			float centerY = viewRect.CenterY();
			if ((int)SurfaceOrientation.Rotation90 == rotation || (int)SurfaceOrientation.Rotation270 == rotation)
			{
				bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
				matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
				// Scale to cover the view. A 1920x1080 view over a 1440x1080 preview uses
				// max(1080/1440, 1920/1080) ≈ 1.78.
				float scale = Math.Max((float)viewHeight / previewSize.Height, (float)viewWidth / previewSize.Width);
				matrix.PostScale(scale, scale, centerX, centerY);
				matrix.PostRotate((90 * (rotation - 2)), centerX, centerY);
			}
			else if ((int)SurfaceOrientation.Rotation180 == rotation)
			{
				matrix.PostRotate(180, centerX, centerY);
			}
			textureView.SetTransform(matrix);
		}
	}

	public class CompareSizesByArea : Java.Lang.Object, IComparator
	{
		public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
		{

			// We cast here to ensure the multiplications won't overflow
			var lsize = (Size)lhs;
			var rsize = (Size)rhs;
			// For example, 1920x1080 (2,073,600) against 1280x720 (921,600) gives 1. Equal areas
			// give 0.
			return Java.Lang.Long.Signum((long)lsize.Width * lsize.Height -
					 (long)rsize.Width * rsize.Height);
		}
	}

	class PreviewSurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
	{
		QRCamFragment owner;

		public PreviewSurfaceTextureListener(QRCamFragment fragment)
		{
			owner = fragment;
		}

		public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
		{
			owner.OpenCamera(width, height);
		}

		public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
		{
			// Returning true lets the view release the SurfaceTexture itself.
			return true;
		}

		public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
		{
			owner.ConfigureTransform(width, height);
		}

		public void OnSurfaceTextureUpdated(SurfaceTexture surface)
		{
		}
	}



	internal class QRCamImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener, QRCodeUtil.IDecodeCompletedListener
	{
		private QRCamFragment owner;
		private Toast toast;

		public QRCamImageAvailableListener(QRCamFragment owner)
		{
			this.owner = owner;
		}


		public void OnImageAvailable(ImageReader reader)
		{
			// Any exception, including a null image, drops this frame. The finally block must
			// close the image, or with maxImages 1 no further frames arrive.
			var image = reader.AcquireNextImage();
			try
			{
				// Plane 0 of YUV_420_888 is the luminance (Y) plane. rowStride is used as the data
				// width because rows may be padded past the image width.
				var plane = image.GetPlanes()[0];
				var buffer = plane.Buffer;
				var bytes = new byte[buffer.Remaining()];
				buffer.Get(bytes);
				int rowStride = image.GetPlanes()[0].RowStride;
				int rowHeight = image.Height;
				int offsetX = 0;
				int offsetY = 0;
				var source = new PlanarYUVLuminanceSource(bytes, rowStride, rowHeight, offsetX, offsetY,
					image.Width, image.Height, owner.swappedDimensions);
				BinaryBitmap binaryBitmap = new BinaryBitmap(new HybridBinarizer(source));
				var result = owner.decoder.Decode(binaryBitmap, this);
				// A positive error is a string resource ID. The previous toast is cancelled so
				// messages replace each other instead of queuing.
				if (result.error > 0)
				{
					if (toast != null)
						toast.Cancel();
					toast = Toast.MakeText(owner.Activity.ApplicationContext, result.error, ToastLength.Short);
					toast.Show();
				}
				else if (result.index > 0 && result.page > 0)
				{
					if (toast != null)
						toast.Cancel();
					var s = "Page " + result.index.ToString() + "/" + result.page.ToString();
					toast = Toast.MakeText(owner.Activity.ApplicationContext, s, ToastLength.Short);
					toast.Show();
					bool[] progress = new bool[result.page];
					for (int i = 0; i < result.page; i++)
					{
						// Bit i of result.progress marks page i+1 as read. With page 3 and
						// progress 0b101, the overlay gets [true, false, true].
						progress[i] = ((result.progress & (1 << i)) == 0) ? false : true;
					}
					owner.overlayView.SetProgress(progress);
				}
			}
			catch (System.Exception ex)
			{

			}
			finally
			{
				if (image != null)
					image.Close();
			}
		}


		public void OnDecodeCompleted(QRCodeUtil.Result result)
		{
			if (toast != null)
				toast.Cancel();
			// This callback may run off the UI thread, so errors go through ShowToast. A result
			// with neither an error nor data is ignored.
			if (result.error > 0)
			{
				owner.ShowToast(result.error);
			}
			else
			{
				if (result.data != null)
				{
					// Success passes the data with code 0 and closes the scanner.
					QRCamActivity.ScanCompletedHandler?.Invoke(result.data, 0);
					owner.Activity?.Finish();
				}
			}
		}
	}

	class QRCamStateCallback : CameraDevice.StateCallback
	{
		QRCamFragment owner;

		public QRCamStateCallback(QRCamFragment fragment)
		{
			owner = fragment;
		}

		public override void OnOpened(CameraDevice cameraDevice)
		{
			// Releases the permit taken in OpenCamera. It must come before the preview session
			// starts so CloseCamera can proceed.
			owner.cameraOpenCloseLock.Release();
			owner.cameraDevice = cameraDevice;
			owner.CreateCameraPreviewSession();
		}
		public override void OnDisconnected(CameraDevice cameraDevice)
		{
			// The permit is released on disconnect and on error too, so every TryAcquire in
			// OpenCamera is matched by exactly one release.
			owner.cameraOpenCloseLock.Release();
			cameraDevice.Close();
			owner.cameraDevice = null;
		}
		public override void OnError(CameraDevice cameraDevice, [GeneratedEnum] CameraError error)
		{
			owner.cameraOpenCloseLock.Release();
			cameraDevice.Close();
			owner.cameraDevice = null;
			if (owner.Activity != null)
			{
				// The error is reported only while the fragment is still attached, since finishing
				// needs its activity.
				QRCamActivity.ScanCompletedHandler?.Invoke(null, Resource.String.camera_outdated);
				owner.Activity.Finish();
			}
		}
	}
}
