/*
 * Records the game screen as an MP4 file in a VelroRa folder under the public Movies directory, on
 * Android 5.0 or later. The calls must come in order. CheckPermission resolves the projection
 * manager and the folder, then asks the user for screen-capture consent. The activity result is
 * then passed to Start, which configures MediaRecorder, builds a MediaProjection and a virtual
 * display that renders into the recorder's surface, and begins recording. Update advances Timer
 * while recording. Stop ends the session, releases the capture, and asks the media scanner to
 * index the file. Info or error callbacks from the recorder route to Game1.instance.StopRecording.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Display;
using Android.Media;
using Android.Media.Projection;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace VelroRa
{
	//録画クラス
	public class Recorder
	{
		//コンテナ形式
		const OutputFormat OUTPUT_FORMAT = OutputFormat.Mpeg4;
		//1秒あたりのフレーム数 30fps
		const int FRAME_RATE = 30;
		//エンコード形式
		const VideoEncoder VIDEO_ENCODER = VideoEncoder.H264;
		//ビットレート:大 8Mbps
		const int VIDEO_BIT_RATE_HIGH = 8388608;
		//ビットレート:小 1Mbps
		const int VIDEO_BIT_RATE_LOW = 1048576;
		//依存が必要な一時変数
		Java.IO.File rootDirectory;
		/// <summary>
		/// Set by Start and read by Stop when the media scanner is asked to index the new file.
		/// </summary>
		string filePath;
		MediaProjectionManager projectionManager;
		//以下３つのオブジェクトがそろわないと録画できない（ダメだったらリトライ必要）
		MediaRecorder recorder;
		/// <summary>
		/// projection and display are created anew by each successful Start and released in Stop.
		/// </summary>
		MediaProjection projection;
		VirtualDisplay display;
		//録画の経過時間
		public float Timer { get; private set; } = 0;
		//録画中かどうか
		public bool IsRecording { get; private set; } = false;
		//スクリーンの縮尺（親から指示あり）
		public float Scale{ get; set; } = 1;

		//破棄（Game破棄時に呼ぶ）
		public void Dispose()
		{
			// Reset returns the recorder to its idle state before Release frees its native
			// resources.
			if ( recorder != null)
			{
				recorder.Reset();
				recorder.Release();
			}
			if ( display != null) display.Release();
		}

		//権限チェック
		public bool CheckPermission()
		{
			//5.0未満は非対応
			if ( !Game1.instance.IsLollipop)
			{
				// Each failed check shows a toast and returns false, so no capture request is
				// sent.
				Utils.Toast( Resource.String.rec_error1, false);
				return false;
			}
			//MediaProjectionのマネージャーオブジェクト取得
			projectionManager = ((Context)Microsoft.Xna.Framework.Game.Activity).GetSystemService( Context.MediaProjectionService).JavaCast<MediaProjectionManager>();
			//外部ストレージの状態確認
			string state = Android.OS.Environment.ExternalStorageState;
			if ( !Android.OS.Environment.MediaMounted.Equals( state))
			{
				Utils.Toast( Resource.String.rec_error2, false);
				return false;
			}
			//保存先ディレクトリを、外部ストレージの Movies に指定する
			Java.IO.File dir = Android.OS.Environment.GetExternalStoragePublicDirectory( Android.OS.Environment.DirectoryMovies);
			// rootDirectory is assigned only here, so Start depends on CheckPermission having run
			// first.
			rootDirectory = new Java.IO.File( dir, "VelroRa");
			//画面キャプチャのインテントを取得
			Intent captureIntent = projectionManager.CreateScreenCaptureIntent();
			//画面キャプチャ開始
			((Activity)Microsoft.Xna.Framework.Game.Activity).StartActivityForResult( captureIntent, Activity1.REQUEST_SCREEN_CAPTURE);
			// True only means the consent screen was launched. The user's answer arrives later as
			// an activity result tagged REQUEST_SCREEN_CAPTURE.
			return true;
		}
		//画面キャプチャ開始
		public void Start( Result resultCode, Intent data)
		{
			//ディレクトリ作成
			if ( !rootDirectory.Exists() && !rootDirectory.Mkdirs())
			{
				Utils.Toast( Resource.String.rec_error3, false);
				return;
			}
			//スクリーンのビデオサイズ決定
			IWindowManager windowManager = ((Context)Microsoft.Xna.Framework.Game.Activity).GetSystemService( Context.WindowService).JavaCast<IWindowManager>();
			DisplayMetrics displayMetrics = new DisplayMetrics();
			windowManager.DefaultDisplay.GetRealMetrics( displayMetrics);
			// For example, a 1920x1080 screen at Scale 0.5 gives 960x540 video. Any Scale other
			// than exactly 1 selects the 1 Mbps bit rate.
			int width = (int)(displayMetrics.WidthPixels * Scale);
			int height = (int)(displayMetrics.HeightPixels * Scale);
			int dp = (int)displayMetrics.DensityDpi;
			//MediaRecorderオブジェクト生成
			if ( recorder == null)
			{
				// The recorder is reused across sessions, so the listeners are attached only on
				// first creation.
				recorder = new MediaRecorder();
				recorder.SetOnInfoListener( new RecorderInfoListener());
				recorder.SetOnErrorListener( new RecorderErrorListener());
			}
			//リセットを忘れると２回目からSetAudioSourceで落ちる
			else recorder.Reset();
			// 画面からキャプチャしてビデオに
			recorder.SetVideoSource( VideoSource.Surface);
			//出力ファイルに書き込むときの形式
			recorder.SetOutputFormat( OUTPUT_FORMAT);
			//1秒あたりのフレーム数
			recorder.SetVideoFrameRate( FRAME_RATE);
			//ビデオデータのエンコード形式
			recorder.SetVideoEncoder( VIDEO_ENCODER);
			//サイズ
			recorder.SetVideoSize( width, height);
			//ビットレート
			recorder.SetVideoEncodingBitRate( Scale == 1 ? VIDEO_BIT_RATE_HIGH : VIDEO_BIT_RATE_LOW);
			//ファイル名
			string timestamp = System.DateTime.Now.ToString( "yyyy_MM_dd_HH_mm_ss");
			// Names the file after the local time in the form yyyy_MM_dd_HH_mm_ss followed by
			// .mp4.
			string fileName = string.Format( "{0}{1}", timestamp, ".mp4");
			filePath = new Java.IO.File( rootDirectory, fileName).AbsolutePath;
			recorder.SetOutputFile( filePath);
			//チェック
			try
			{
				// MediaRecorder requires the video source before the output format, and the format
				// before the encoder, size and rate settings. Prepare rejects a bad setup, and
				// then IsRecording stays false.
				recorder.Prepare();
			}
			catch ( System.Exception)
			{
				Utils.Toast( Resource.String.rec_error4, false);
				return;
			}
			//MediaProjectionを作る
			projection = projectionManager.GetMediaProjection( (int)resultCode, data);
			if ( projection == null)
			{
				Utils.Toast( Resource.String.rec_error4, false);
				return;
			}
			//Surface と MediaProjectionを紐づける
			Android.Views.Surface surface = recorder.Surface;
			// The virtual display matches the video size and the screen density, and it draws into
			// the recorder's input surface, so the captured screen is what gets encoded.
			display = projection.CreateVirtualDisplay( "VelroRa", width, height, dp, DisplayFlags.Presentation, surface, null, null);
			//録画開始
			recorder.Start();
			// IsRecording becomes true only after the recorder has started, and Stop relies on
			// that flag.
			IsRecording = true;
			Timer = 0;
			Game1.instance.SePlay( Game1.SES.REC, 1f);
		}
		//更新
		public void Update( Microsoft.Xna.Framework.GameTime gameTime)
		{
			//経過時刻[秒]取得
			float d = (float)gameTime.ElapsedGameTime.TotalSeconds;
			//録画なら経過時間更新
			if ( IsRecording) Timer += d;
		}
		//停止
		public void Stop()
		{
			// Does nothing unless a session started by Start is still running.
			if ( recorder != null && IsRecording)
			{
				try
				{
					// If stopping throws, the finally block still clears the state and releases
					// the capture, and then the method returns without scanning the file.
					recorder.Stop();
				}
				catch ( System.Exception)
				{
					Utils.Toast( Resource.String.rec_error4, false);
					return;
				}
				finally
				{
					IsRecording = false;
					Timer = 0;
					//スクリーンのキャプチャ終了
					projection.Stop();
					display.Release();
					Game1.instance.SePlay( Game1.SES.REC, 1f);
				}
				//ファイルスキャン
				string[] paths = new string[]{ filePath};
				string[] types = new string[]{ "video/mp4"};
				MediaScannerConnection.ScanFile( ((Activity)Microsoft.Xna.Framework.Game.Activity).ApplicationContext, paths, types, new MediaScannerListener());
				//「録画終了」トースト
				Utils.Toast( Resource.String.rec_finish, false);
			}
		}

		//録画情報処理
		class RecorderInfoListener : Java.Lang.Object, MediaRecorder.IOnInfoListener
		{
			/// <summary>
			/// The cases take no action; every info code, whatever its value, ends the recording.
			/// </summary>
			public void OnInfo( MediaRecorder mr, [GeneratedEnum] MediaRecorderInfo what, int extra)
			{
				switch ( what)
				{
					case MediaRecorderInfo.Unknown:
						break;
					case MediaRecorderInfo.MaxDurationReached:
						break;
				}
				//どんな情報でも録画中の場合は強制的に終了
				Game1.instance.StopRecording();
			}
		}
		//録画エラー処理
		class RecorderErrorListener : Java.Lang.Object, MediaRecorder.IOnErrorListener
		{
			/// <summary>
			/// As with info, every error code ends the recording.
			/// </summary>
			public void OnError( MediaRecorder mr, [GeneratedEnum] MediaRecorderError what, int extra)
			{
				switch ( what)
				{
					case MediaRecorderError.Unknown:
						break;
				}
				//どんなエラーでも録画中の場合は強制的に終了
				Game1.instance.StopRecording();
			}
		}
		//ファイルスキャン完了
		class MediaScannerListener : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener
		{
			/// <summary>
			/// The scan result is not used.
			/// </summary>
			public void OnScanCompleted( string path, Android.Net.Uri uri)
			{
			}
		}
	}
}
