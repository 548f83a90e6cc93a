/*
 * Runs an NPC conversation as a chain of NpcTalkItem nodes and pushes each step to the view
 * through public delegate fields. Next and the button handlers call SetNext, which alternates
 * between two phases held in isDialog. In the dialog phase it resolves conditions with
 * GetNextNode, makes the node the Model, shows it through SetName and gathers option buttons.
 * After an Option node has been shown, the next SetNext call only enters selection mode (isSelect)
 * for it. Speaker animations and a voice AudioSource are set up as lines appear, and EndTalk tears
 * them down and raises EndView.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Artemis;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.UI
{
    /// <summary>
    /// Registered as the preloaded Talk UI in the Gui group, with no raycaster and no open or close
    /// animation.
    /// </summary>
    [UI(name = "Talk",
        preload = true,
        raycaster = false,
        animation = UIAnimationType.None,
        group = UIGroup.Gui)]
    public class CtrlTalk : NotifyPropertyChangedController<NpcTalkItem>
    {
        /// <summary>
        /// Raised by EndTalk after the talk animations are stopped and before the voice object is
        /// destroyed.
        /// </summary>
        public Action EndView;

        /// <summary>
        /// Raised at the start of every dialog-phase SetNext, so the view can leave option
        /// selection before the next line is shown.
        /// </summary>
        public Action EndSelect;

        /// <summary>
        /// Receives the number of entries in buttons after an Option node's ButtonList is resolved.
        /// The count is at least one, because a fallback exit entry is added when no button passes
        /// its conditions.
        /// </summary>
        public Action<int> RefreshButton;

        /// <summary>
        /// Raised after the option node becomes Model and isSelect is switched on, which is when
        /// button presses start being accepted.
        /// </summary>
        public Action EnterOption;

        /// <summary>
        /// Receives only the message, for lines whose TalkID is 99.
        /// </summary>
        public Action<string> AsideView;

        /// <summary>
        /// True while the options are waiting for a choice. Next ignores input while it is set, and
        /// the button handlers ignore input while it is clear. SetDialog clears it.
        /// </summary>
        private bool isSelect;

        /// <summary>
        /// Receives the speaker name, the message and the face sprite for lines that are not
        /// asides. The sprite is null when there is no image.
        /// </summary>
        public Action<string, string, Sprite> DefaultView;

        /// <summary>
        /// Entities whose talk animation was started, keyed by TalkID, so EndTalk can stop them.
        /// Only the first entity seen for each TalkID is kept.
        /// </summary>
        private Dictionary<string, Entity> animations;

        /// <summary>
        /// Option nodes that passed GetNextNode for the current Option node. UpdateCell and
        /// ButtonNext index into this list.
        /// </summary>
        private List<NpcTalkItem> buttons = new List<NpcTalkItem>();

        /// <summary>
        /// Set from the constructor. When true, SetName calls PlayAudio for every line it shows.
        /// </summary>
        private bool openTalkVoice;

        /// <summary>
        /// Display mode picked by SetName. It decides whether DefaultView or AsideView receives the
        /// line.
        /// </summary>
        private TalkState state;

        /// <summary>
        /// Played once for each line shown during the dialog phase.
        /// </summary>
        private SoundEffect soundEffect = new SoundEffect("NextTalk");

        /// <summary>
        /// Phase flag for SetNext. True means the next call resolves and shows a new node. False
        /// means an Option node is on screen and the next call opens selection. It starts as true.
        /// </summary>
        private bool isDialog = true;

        /// <summary>
        /// Created on first use as a child of the player to hold the voice AudioSource. EndTalk
        /// destroys it.
        /// </summary>
        private GameObject audioObject;

        private enum TalkState
        {
            None,

            Default,
            
            Aside,

            NoImage
        }

        /// <summary>
        /// The model passed to the base class is the starting Model. SetNext compares its Id, so
        /// passing a node with the same Id ends the talk.
        /// </summary>
        public CtrlTalk(NpcTalkItem model, bool talkVoive)
            : base(model)
        {
            animations = new Dictionary<string, Entity>();
            openTalkVoice = talkVoive;
        }

        /// <summary>
        /// Moves on from the current line when no choice is pending. It first runs the line's
        /// Action, then moves to its NextDialog.
        /// </summary>
        public void Next()
        {
            if (isSelect)
            {
                return;
            }

            DoReward(Model);

            // When NextDialog is null, Model itself is passed. In the dialog phase SetNext ends
            // the talk when the node's Id equals Model.Id, so this closes the conversation.
            SetNext(Model.NextDialog ?? Model);
        }

        /// <summary>
        /// Handles a choice by its index into buttons, so the index must be below buttons.Count. It
        /// records the chosen Id in SelectedTalk, which UpdateCell uses to mark options that were
        /// picked before.
        /// </summary>
        public void ButtonNext(int idx)
        {
            if (!isSelect)
            {
                return;
            }

            if (!Game.PlayData.SelectedTalk.Contains(buttons[idx].Id))
            {
                Game.PlayData.SelectedTalk.Add(buttons[idx].Id);
            }

            var node = buttons[idx];

            BunttonNext(node);
        }

        /// <summary>
        /// Runs the chosen button's Action, then takes one of three paths. A Dialog button with a
        /// NextDialog moves to that line. An Option button that has its own buttons goes back
        /// through SetNext itself. Anything else ends the talk.
        /// </summary>
        private void BunttonNext(NpcTalkItem buttonNode)
        {
            if (!isSelect)
            {
                return;
            }

            if (!Game.PlayData.SelectedTalk.Contains(buttonNode.Id))
            {
                Game.PlayData.SelectedTalk.Add(buttonNode.Id);
            }

            DoReward(buttonNode);

            if (buttonNode.TalkItemType is NpcTalkItem.eTalkItemType.Dialog && buttonNode.NextDialog != null)
            {
                SetNext(buttonNode.NextDialog);
            }
            else
            {
                if (buttonNode.TalkItemType is NpcTalkItem.eTalkItemType.Option && buttonNode.ButtonList != null &&
                    buttonNode.ButtonList.Count > 0)
                {
                    SetNext(buttonNode);
                }
                else
                {
                    EndTalk();
                }
            }
        }

        /// <summary>
        /// Entry point that shows a starting node through the same SetNext path. In the dialog
        /// phase, a node with Model's Id ends the talk at once.
        /// </summary>
        public void GetTalk(NpcTalkItem node)
        {
            SetNext(node);
        }

        /// <summary>
        /// Fills a recycled button cell. Cells at or beyond buttons.Count are hidden. The others
        /// get a picked-before flag and the message, and a press on them goes to BunttonNext.
        /// </summary>
        public void UpdateCell(WgTalkButton cell, int index)
        {
            var cnt = index < buttons.Count;
            cell.gameObject.SetActive(cnt);

            if (!cnt)
            {
                return;
            }

            var item = buttons[index];
            cell.SetCellView(new object[] { Game.PlayData.SelectedTalk.Contains(item.Id), item == null ? string.Empty : item.Message });

            cell.Confrim.DownEvent.AddListener(() => { BunttonNext(item); });
        }

        /// <summary>
        /// Resolves a node against its Condition. A node with no Condition, or whose Condition is
        /// true, is returned. A node whose Condition is false is replaced by its NextFalseDialog,
        /// which is then checked the same way. Example: A(false) then B(false) then C(no condition)
        /// returns C. A(false) then null returns null. The loop also returns null after following
        /// more than 200 false conditions.
        /// </summary>
        private NpcTalkItem GetNextNode(NpcTalkItem node)
        {
            NpcTalkItem nextNode = null;
            int k = 0;
            var tmpNode = node;
            while (nextNode == null)
            {
                if (k > 200)
                {
                    break;
                }

                if (tmpNode == null)
                {
                    nextNode = null;
                    break;
                }

                if (tmpNode.Condition != null)
                {
                    if (tmpNode.Condition.GetValue<bool>())
                    {
                        nextNode = tmpNode;
                        break;
                    }
                    else
                    {
                        tmpNode = tmpNode.NextFalseDialog;
                    }
                }
                else
                {
                    nextNode = tmpNode;
                    break;
                }

                k++;
            }

            return nextNode;
        }

        /// <summary>
        /// Turns &lt;br&gt; into newlines, fills {name_1} with the player's SurName and fills
        /// {name_2} with the player's Name.
        /// </summary>
        private string ReplaceMsg(string message)
        {
            message = message.Replace("<br>", "\n");
            message = message.Replace("{name_1}", Game.PlayData.Player.SurName);
            message = message.Replace("{name_2}", Game.PlayData.Player.Name);

            return message;
        }

        /// <summary>
        /// In the dialog phase the talk ends when either Id is empty, when the node has the current
        /// Model's Id, or when no node in its chain passes its conditions. Otherwise the resolved
        /// node is shown, its buttons are gathered, and the phase switches to option when the node
        /// is an Option. In the option phase the node is used as it is: it becomes Model, selection
        /// starts, and the phase switches back to dialog.
        /// </summary>
        private void SetNext(NpcTalkItem node)
        {
            if (isDialog)
            {
                EndSelect?.Invoke();

                NpcTalkItem nextNode = null;

                if (Model.Id.IsNullOrEmpty() || node.Id.IsNullOrEmpty() || Model.Id.Equals(node.Id))
                {
                    EndTalk();
                    return;
                }

                nextNode = GetNextNode(node);

                if (nextNode == null)
                {
                    EndTalk();
                    return;
                }

                SetDialog(nextNode);

                RefreshButtons(nextNode);
                isDialog = nextNode.TalkItemType is NpcTalkItem.eTalkItemType.Dialog;

                soundEffect.PlayOnce();
            }
            else
            {
                SetOption(node);
                isDialog = true;
            }
        }

        /// <summary>
        /// Acts only on Option nodes. It rebuilds buttons from ButtonList by resolving each entry
        /// with GetNextNode and dropping entries that resolve to null. Messages are rewritten on
        /// the resolved nodes. With a null ButtonList, buttons is cleared and RefreshButton is not
        /// raised.
        /// </summary>
        private void RefreshButtons(NpcTalkItem nextNode)
        {
            if (nextNode != null && nextNode.TalkItemType == NpcTalkItem.eTalkItemType.Option)
            {
                buttons.Clear();
                if (nextNode.ButtonList != null)
                {
                    foreach (var b in nextNode.ButtonList)
                    {
                        NpcTalkItem buttonNode = null;

                        buttonNode = GetNextNode(b);

                        if (buttonNode != null)
                        {
                            buttonNode.Message = ReplaceMsg(buttonNode.Message);
                            buttons.Add(buttonNode);
                        }
                    }

                    // When every button fails its conditions, a single entry with an empty TalkID
                    // and fixed text is added, so the player still has a choice.
                    if (buttons.Count == 0)
                    {
                        buttons.Add(new NpcTalkItem() { TalkID = string.Empty, Message = "離開(程式做的)" });
                    }

                    RefreshButton?.Invoke(buttons.Count);
                }
            }
        }

        /// <summary>
        /// Evaluates the node's Action for its side effects. Any exception is logged, and the
        /// conversation carries on.
        /// </summary>
        private void DoReward(NpcTalkItem node)
        {
            try
            {
                if (node != null)
                {
                    node.Action?.GetValue();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// Clearing isSelect here means a line shown after a choice accepts Next again.
        /// </summary>
        private void SetDialog(NpcTalkItem nextNode)
        {
            if (nextNode != null)
            {
                if (isSelect)
                {
                    isSelect = false;
                }

                SetModel(nextNode);
            }
            else
            {
                EndTalk();
            }
        }

        /// <summary>
        /// Skipped when the node has the current Model's Id, so the same line is not set up twice.
        /// Otherwise Model is set from node.Copy(), and its placeholders are filled before SetName
        /// shows it.
        /// </summary>
        private void SetModel(NpcTalkItem node)
        {
            if (Model != null && Model.Id.Equals(node.Id))
            {
                return;
            }

            Model = node.Copy();
            Model.Message = ReplaceMsg(Model.Message);
            SetName(Model);
        }

        /// <summary>
        /// Sets Model from the node, which does nothing when the Id already matches. It then opens
        /// selection for the buttons that RefreshButtons gathered earlier.
        /// </summary>
        private void SetOption(NpcTalkItem parent)
        {
            SetModel(parent);
            isSelect = true;

            EnterOption?.Invoke();
        }

        /// <summary>
        /// Picks the speaker, face and display mode from TalkID. TalkID 99 is shown as an aside,
        /// with no speaker lookup and no animation. TalkID 0 uses the player's full name, the
        /// player's head image and the player entity. Any other TalkID is looked up as an entity
        /// Id. It uses that NPC's name, and shows its head image only when IsShowImage is set and
        /// ImageBigHeadId is not empty.
        /// </summary>
        private void SetName(NpcTalkItem item)
        {
            var newState = TalkState.None;
            Sprite faceSprite = null;
            Entity entity = null;
            if (!item.TalkID.Equals("99"))
            {
                string name = string.Empty;
                string id = string.Empty;
                if (item.TalkID.Equals("0"))
                {
                    name = Game.PlayData.Player.SurName + Game.PlayData.Player.Name;
                    var headImagePath = string.Format(GameConfig.HeadImagePath, GameConfig.PlayerTag);
                    id = GameConfig.PlayerTag;
                    faceSprite = Game.Resource.Load<Sprite>(headImagePath);
                    entity = Game.EntityManager.GetPlayerEntity();
                }
                else
                {
                    id = item.TalkID;
                    entity = Game.EntityManager.GetEntity(id);
                    var comp = entity?.GetComponent<NpcObjectComponent>();
                    if (comp != null && comp.Npc != null)
                    {
                        // Reading HeadImage is guarded. Any exception just leaves the face empty.
                        try
                        {
                            faceSprite = null;
                            if (comp.Npc.IsShowImage && !comp.Npc.ImageBigHeadId.IsNullOrEmpty())
                            {
                                faceSprite = comp.Npc.HeadImage;
                            }
                        }
                        catch
                        {
                            faceSprite = null;
                        }
                    }

                    // The name stays null when the entity or its NPC data is missing.
                    name =comp?.Npc?.Name;
                }

                newState = TalkState.Default;
                PlayAnimation(item, entity);
                item.TalkName = name;
            }
            else
            {
                item.TalkName = "Aside";
                newState = TalkState.Aside;
            }

            state = newState;
            switch (state)
            {
                case TalkState.Default:
                case TalkState.NoImage:
                    DefaultView?.Invoke(item.TalkName, item.Message, faceSprite);
                    break;
                case TalkState.Aside:
                    AsideView?.Invoke(item.Message);
                    break;
            }

            if (openTalkVoice)
            {
                PlayAudio(item, entity);
            }
        }

        /// <summary>
        /// Resets the speaker's eyelids. When the line lists animations, it plays a standing
        /// animation first and switches to the line's own animations 0.1 seconds later through a
        /// Timer. The entity is recorded in animations so EndTalk can stop it, and errors are
        /// logged.
        /// </summary>
        private void PlayAnimation(NpcTalkItem item, Entity entity)
        {
            try
            {
                if (entity == null)
                {
                    return;
                }

                var avatarComp = entity.GetComponent<AvatarComponent>();
                avatarComp?.ResetEyelids();

                if (item.Animations != null && item.Animations.Count > 0)
                {
                    if (!animations.ContainsKey(item.TalkID))
                    {
                        animations.Add(item.TalkID, entity);
                    }

                    NpcAnimationComponent aniComp = entity.GetBaseComponent<NpcAnimationComponent>();

                    if (aniComp != null)
                    {
                        aniComp.SetTalkAnimation(new List<string>() { "ml_standA00" });
                        aniComp.PlayTalkAnimation();

                        new Utility.Timer(0.1f, () =>
                        {
                            aniComp.SetTalkAnimation(item.Animations);
                            aniComp.PlayTalkAnimation();
                        }).Start();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// Loads a .wav file whose name is built from TalkAudioPath and the line's Id. With no
        /// clip, any playing voice is stopped so the previous line does not carry on. Otherwise, a
        /// non-looping 2D AudioSource routed to the Voice output is created under the player on
        /// first use, and the clip is restarted on it.
        /// </summary>
        private void PlayAudio(NpcTalkItem item, Entity entity)
        {
            var filename = $"{String.Format(GameConfig.TalkAudioPath, item.Id)}.wav";

            var clip = Game.Resource.Load<AudioClip>(filename);
            if (clip == null)
            {
                if (audioObject?.GetComponent<AudioSource>())
                {
                    audioObject?.GetComponent<AudioSource>().Stop();
                }

                return;
            }

            if (audioObject == null)
            {
                audioObject = new GameObject("TalkAudio");
                audioObject.transform.SetParent(Game.PlayerFSM.Player.transform, false);
                audioObject.transform.localPosition = Vector3.zero;
            }

            var source = audioObject.GetComponent<AudioSource>();

            if (source == null)
            {
                source = audioObject.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.loop = false;
                source.spatialBlend = 0;
                source.maxDistance = 30;
                Game.Audio.SetOutput(source, GameAudioType.Voice);
            }

            source.Stop();
            source.clip = clip;
            source.Play();
        }

        /// <summary>
        /// Stops the talk animation and resets the eyelids on every recorded entity. It then raises
        /// EndView and destroys the voice object.
        /// </summary>
        private void EndTalk()
        {
            foreach (var a in animations)
            {
                if (a.Value != null)
                {
                    a.Value.GetBaseComponent<NpcAnimationComponent>()?.StopTalkAnimation();
                    a.Value.GetComponent<AvatarComponent>()?.ResetEyelids();
                }
            }

            EndView?.Invoke();
            if (audioObject != null)
            {
                Utility.Extensions.Destroy(audioObject);
            }
        }
    }
}
