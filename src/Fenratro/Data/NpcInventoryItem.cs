/*
 * Maps one tab-delimited row to an NPC's reaction to an item: which character, which item, like or
 * dislike, and the talk and voice ids to use. After parsing, OnAfterItemParse turns the
 * comma-separated voice ids into loaded AudioClips. GetVoice then picks one of those clips at
 * random each time it is called. The clip list is never written to the file, and only this class
 * or its subclasses can replace it.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NpcInventoryItem : Item, IAfterItemParse
    {
        [DisplayName("CharacterID")]
        [FieldOrder(5)]
        public string CharacterID
        {
            get { return characterID; }
            set
            {
                if (string.Equals(characterID, value, StringComparison.Ordinal)) return;
                characterID = value;
                OnPropertyChanged("CharacterID");
            }
        }
        private string characterID;

        [DisplayName("物品ID")]
        [FieldOrder(10)]
        public string ItemID
        {
            get { return itemID; }
            set
            {
                if (string.Equals(itemID, value, StringComparison.Ordinal)) return;
                itemID = value;
                OnPropertyChanged("ItemID");
            }
        }
        private string itemID;

        [DisplayName("喜歡或討厭")]
        [FieldOrder(15)]
        public bool IsLike
        {
            get { return isLike; }
            set
            {
                if (isLike == value) return;
                isLike = value;
                OnPropertyChanged("IsLike");
            }
        }
        private bool isLike;

        [DisplayName("對話ID")]
        [FieldOrder(20)]
        public string TalkID
        {
            get { return talkID; }
            set
            {
                if (string.Equals(talkID, value, StringComparison.Ordinal)) return;
                talkID = value;
                OnPropertyChanged("TalkID");
            }
        }
        private string talkID;

        [DisplayName("語音ID")]
        [FieldOrder(30)]
        public string VoiceID
        {
            get { return voiceID; }
            set
            {
                if (string.Equals(voiceID, value, StringComparison.Ordinal)) return;
                voiceID = value;
                OnPropertyChanged("VoiceID");
            }
        }
        private string voiceID;

        /// <summary>
        /// Holds only clips that loaded successfully, so its count can be smaller than the number
        /// of ids in VoiceID.
        /// </summary>
        [FieldHidden]
        public List<AudioClip> VoiceItem
        {
            get { return voiceItem; }
            protected set
            {
                if (voiceItem == value) return;
                voiceItem = value;
                OnPropertyChanged("VoiceItem");
            }
        }
        private List<AudioClip> voiceItem;

        /// <summary>
        /// Returns null when no clip is available, including when OnAfterItemParse has not run yet.
        /// Otherwise a clip is chosen per call, so repeated calls may return different voices.
        /// </summary>
        public AudioClip GetVoice()
        {
            if (!VoiceItem.HasData())
            {
                return null;
            }

            return VoiceItem.Random();
        }

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // Replaces the list on every call, so parsing again discards earlier clips instead of
            // appending duplicates, and an empty VoiceID leaves an empty list rather than null.
            VoiceItem = new List<AudioClip>();
            if (!VoiceID.IsNullOrEmpty())
            {
                string[] voice = VoiceID.Split(',');
                if (voice == null || voice.Length == 0)
                {
                    return;
                }

                // Each piece is used exactly as split, without trimming. For VoiceID "3,7",
                // TalkAudioPath is formatted once with "3" and once with "7". A missing file is
                // logged with this row's Id and skipped, so the rest still load.
                foreach (string id in voice)
                {
                    string path = string.Format(GameConfig.TalkAudioPath, id);
                    AudioClip ac = res.Load<AudioClip>(path);
                    if (ac == null)
                    {
                        Logger.LogError(Id + "找不到" + id + "的語音檔案");
                        continue;
                    }
                    VoiceItem.Add(ac);
                }
            }
        }
    }
}
