// Stand-in for Unity (UnityEngine.Video): a video player with nothing to decode; a video that is played reaches its end on the next frame.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler loopPointReached;
		public string url { get; set; }
		public bool isPlaying { get; private set; }
		public void Play()
		{
			isPlaying = true;
			new AsyncOperation(() =>
			{
				if (!isPlaying) return;
				isPlaying = false;
				loopPointReached?.Invoke(this);
			});
		}
		public void Stop() { isPlaying = false; }
	}
}
