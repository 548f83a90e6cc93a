/*
 * Event data for a performance: a movie id, JSON, and an obsolete graph.
 */
using Fenratro.Flow;
using System;

namespace Fenratro.FSM.Main
{
	public class PerformanceEventArgs : EventArgs
	{
		public string MovieId { get; set; }

		[Obsolete]
		public MovieEventGraph Graph { get; set; }

		public string Json { get; set; }
	}

}
