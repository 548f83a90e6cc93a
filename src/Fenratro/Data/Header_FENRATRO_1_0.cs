/*
 * Save header kept in public fields; because it is a struct, its default value leaves the list,
 * the byte array and the strings null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    public struct Header_FENRATRO_1_0
    {
        public DateTime saveTime;
        public TimeSpan playedTime;
        public int playedDays;
        public string trackedQuestId;
        public string modName;
        public string modId;
        public List<string> teammateNames;
        public GameDifficulty difficulty;
        public byte[] screenShotData;
    }
}
