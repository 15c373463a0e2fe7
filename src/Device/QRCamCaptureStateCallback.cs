/*
 * Once the preview session is configured, stores it on the owning fragment and starts a repeating
 * preview request on the background handler. If configuration fails, it shows a toast.
 */
using Android.Hardware.Camera2;

namespace VelroRa.Device
{
	//プレビューのキャプチャセッションができたら繰り返しキャプチャを始める
	internal class QRCamCaptureStateCallback : CameraCaptureSession.StateCallback
	{
		private QRCamFragment owner;

		public QRCamCaptureStateCallback(QRCamFragment owner)
		{
			this.owner = owner;
		}

		public override void OnConfigured(CameraCaptureSession session)
		{
			//カメラが閉じられていたら何もしない
			if (null == owner.cameraDevice)
				return;
			// The session is stored before the request is built, so the fragment holds it even if
			// starting the request throws.
			owner.captureSession = session;
			try
			{
				owner.previewRequest = owner.previewRequestBuilder.Build();
				owner.captureSession.SetRepeatingRequest(owner.previewRequest, null, owner.backgroundHandler);
			}
			catch (CameraAccessException ex)
			{
			}
		}

		public override void OnConfigureFailed(CameraCaptureSession session)
		{
			owner.ShowToast(Resource.String.camera_cannot_user);
		}
	}
}
