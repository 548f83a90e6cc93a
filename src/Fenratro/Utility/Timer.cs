using System;
using UnityEngine;

namespace Fenratro.Utility
{
	/// <summary>以遊戲時間計時，時間到在主執行緒呼叫回呼</summary>
	public class Timer
	{
		private readonly float interval;
		private readonly Action callback;
		private int run;
		private bool paused;

		public bool IsRepeating { get; set; }

		public bool IsRunning { get; private set; }

		public float PassTime { get; private set; }

		public Timer(float seconds, Action callback)
		{
			interval = seconds;
			this.callback = callback;
		}

		public void Start()
		{
			IsRunning = true;
			paused = false;
			PassTime = 0f;
			Run(++run);
		}

		public void Stop()
		{
			IsRunning = false;
			run++;
		}

		public void Pause()
		{
			paused = true;
		}

		public void Resume()
		{
			paused = false;
		}

		public void Reset()
		{
			PassTime = 0f;
		}

		private async void Run(int current)
		{
			while (true)
			{
				await 0;
				if (current != run)
				{
					return;
				}
				if (paused)
				{
					continue;
				}
				PassTime += Time.deltaTime;
				if (PassTime < interval)
				{
					continue;
				}
				if (IsRepeating)
				{
					PassTime -= interval;
				}
				else
				{
					Stop();
				}
				callback?.Invoke();
			}
		}
	}
}
