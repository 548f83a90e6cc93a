/*
 * Enters a movie performance. It loads Config/MovieEvent/{PerformanceId}.json into a
 * MovieEventGraph and sends the main FSM a PERFORMANCE event carrying that graph.
 */
using System;

using Newtonsoft.Json;

using UnityEngine;


using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    [Description("動作/特殊事件/進入Movie")]
	public class RunMovieAction : GameAction
	{
        [InputField("編號")]
        public string PerformanceId;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            // OnPerformance is async void and not awaited, so GetValue returns before the 0.1
            // second wait and before the FSM event is sent.
            OnPerformance();
            return base.GetValue();
        }

        private async void OnPerformance()
        {
            Logger.Log($"進入Movie {PerformanceId} 等待0.1秒 !!", Logger.LogLevel.MESSAGE);
            await AsyncTools.WaitForSeconds(0.1f);
            Logger.Log($"進入Movie {PerformanceId} !!", Logger.LogLevel.MESSAGE);
            //是否為空，如果不是空的，那就先播放指定的MovieEvent.json
            if (OnMovieEventCreate() is MovieEventGraph graph)
            {
                Game.FSM.SendEvent(MainStateMachine.PERFORMANCE, new PerformanceEventArgs { Graph = graph });
            }
            return;

        }

        private MovieEventGraph OnMovieEventCreate()
        {
            var bytes = Game.Resource.LoadBytes($"Config/MovieEvent/{PerformanceId}.json");
            // A missing or empty file logs an error and returns null, and then no PERFORMANCE
            // event is sent.
            if (bytes == null || bytes.Length == 0)
            {
                Logger.LogError($"找不到Movie或Movie資料為空 {PerformanceId} !!");
                return null;
            }
            var json = System.Text.Encoding.UTF8.GetString(bytes);
            return new MovieEventGraph(json);

        }

    }

}
