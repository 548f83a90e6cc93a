/*
 * Summary data of a save: screenshot and its size, play time, day count, mod identity, quest,
 * hearsay and difficulty.
 */
using Artemis.Interface;
using MessagePack;
using System;
using UnityEngine;

namespace Fenratro.Data
{
    public interface ISimpleSaveData
    {
        /// <summary>
        /// Size paired with ScreenShot, which is held as a string; of all members, only ModName and
        /// ModId can be set.
        /// </summary>
        Vector2 ScreenShotSize { get; }

        /// <summary>遊戲畫面截圖</summary>
        string ScreenShot { get; }

        /// <summary>總遊玩時間</summary>
        TimeSpan TotalTime { get; }

        /// <summary>開始遊戲至今幾天</summary>
        int DaysFromBeginning { get; }

        /// <summary>模組資訊 - 名稱</summary>
        string ModName { get; set; }

        /// <summary>模組資訊 - Id</summary>
        string ModId { get; set; }

        /// <summary>任務資訊</summary>
        QuestData Quest { get; }

        /// <summary>小道消息資訊</summary>
        HearsayData Hearsay { get; }

        /// <summary>遊戲難度</summary>
        GameDifficulty Difficulty { get; }

    }
}
