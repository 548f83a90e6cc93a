using System;
using System.IO;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.Video;

namespace Fenratro.UI
{
	/// <summary>
	/// 全畫面播放影片, 播完(或跳過)時回呼
	/// </summary>
	public class UIVideo : UIForm
	{
		[SerializeField]
		private VideoPlayer videoPlayer;

		private Action onDone;
		private bool canSkip;

		public void Play(string file, bool canSkip, Action onDone)
		{
			this.canSkip = canSkip;
			this.onDone = onDone;
			var path = Path.Combine(Application.streamingAssetsPath, file);
			if (!File.Exists(path))
			{
				Logger.LogWarning("找不到影片 " + path);
				Finish();
				return;
			}
			if (videoPlayer == null)
			{
				videoPlayer = gameObject.AddComponent<VideoPlayer>();
			}
			Game.Input.Push(this);
			videoPlayer.url = path;
			videoPlayer.loopPointReached += source => Finish();
			videoPlayer.Play();
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			if (canSkip && (e.Key == Key.Confrim || e.Key == Key.Cancel))
			{
				videoPlayer?.Stop();
				Finish();
			}
		}

		private void Finish()
		{
			Game.Input.Pop(this);
			var done = onDone;
			onDone = null;
			done?.Invoke();
		}

		public override void Close()
		{
			Game.Input.Pop(this);
			base.Close();
		}
	}
}
