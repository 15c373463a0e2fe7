/*
 * Sends one HTTP POST at a time on a background thread and lets the caller poll its progress
 * through GetStatus. Post checks connectivity and starts the worker, and the worker sets Success
 * or Error. After Success, GetResult parses the stored response as JSON and resets the status to
 * Ready.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;


namespace VelroRa
{
	public class HttpPost
	{
		public HttpPost()
		{

		}

		public enum PostStatus
		{
			Ready,
			Working,
			Success,
			Error
		}

		Thread httpThread;
		PostStatus status;
		string url;
		Dictionary<string, string> param;

		string strResult;

		public PostStatus GetStatus()
		{
			return status;
		}

		public bool Post(string url_, Dictionary<string, string> param_)
		{
			// Returns false while an earlier request thread is still alive.
			if ((httpThread != null) && (httpThread.IsAlive == true))
				return false;

			Android.Net.ConnectivityManager connectivityManager =
				(Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
			Android.Net.NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
			// Without an active connection, Post reports Error at once without starting a thread,
			// but still returns true.
			if ((activeNetworkInfo == null) || (activeNetworkInfo.IsConnected == false))
			{
				status = PostStatus.Error;
				strResult = "Error";
				return true;
			}

			url = url_;
			param = param_;
			status = PostStatus.Working;
			httpThread = new Thread(new ThreadStart(HttpPostThread));
			httpThread.Start();

			return true;
		}

		private void HttpPostThread()
		{
			try
			{
				Task<String> task = Utils.HttpPost(1, url, param);

				// Blocks this worker thread until the request completes.
				strResult = task.Result;

				// A reply of "Error" or an empty string counts as failure.
				if ((strResult == "Error") || (strResult == ""))
				{
					status = PostStatus.Error;
					return;
				}

				status = PostStatus.Success;
			}
			catch (Exception)
			{
				status = PostStatus.Error;
			}
		}

		public T GetResult<T>()
		{
			status = PostStatus.Ready;

			return JsonClass.FromJson<T>(Encoding.UTF8.GetBytes(strResult));
		}
	}
}
