/*
 * Shows one unit's post-battle summary (portrait, HP/MP, level, experience bar, equipped book and
 * status icons) and animates it with DOTween. SetData must run first: it caches the character, the
 * scaled experience gain and the low-HP/MP flags that the later methods read. PlayTween slides and
 * fades the panels in, and PlayLevelUp then fills the experience bar and the book counter side by
 * side. PlayExp splits the gain into one tween per level crossed, and OnLeveUp and OnLearnSkillNew
 * fire from tween callbacks to show level and skill badges with sounds.
 */
using DG.Tweening;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgUnitSummary : MonoBehaviour
    {
        [SerializeField]
        private Image background;

        [SerializeField, Header("Property View")]
        private Image portrait;

        [SerializeField]
        private Text unitName;

        [SerializeField]
        private Text textHp;

        [SerializeField]
        private Text textMp;

        [SerializeField]
        private Text level;

        [SerializeField]
        private WgFilled exp;

        [SerializeField]
        private Text bookName;

        [SerializeField]
        private Text bookExp;

        [SerializeField]
        private Image skillUp;

        [SerializeField]
        private Image injured;

        [SerializeField]
        private Image wounded;

        [SerializeField]
        private Image poisoned;

        [SerializeField]
        private Image levelUp;

        [SerializeField, Header("Tween")]
        private RectTransform tweenName;

        [SerializeField]
        private RectTransform tweenProperty;

        [SerializeField]
        private RectTransform tweenExp;

        [SerializeField]
        private Image[] tweenLevelUpArrow;

        [SerializeField]
        private RectTransform tweenBook;

        [SerializeField]
        private RectTransform tweenBookNew;

        /// <summary>
        /// Cached by SetData; PlayExp, OnLeveUp and OnLearnSkillNew read it, so calling them before
        /// SetData has nothing to work on.
        /// </summary>
        private Data.Character character;

        /// <summary>
        /// Experience gain after the character's factor and rounding up, set by SetData.
        /// </summary>
        private int addExp;

        /// <summary>
        /// True when HP was above a quarter of max at SetData time; PlayTween colors the HP text
        /// red when false.
        /// </summary>
        private bool hpValue;

        private bool mpValue;

        /// <summary>
        /// Book skill experience before the gain; 0 when the character has no learning skill node.
        /// </summary>
        private int currentExp;

        /// <summary>
        /// Each widget owns its sounds; expSound loops while the bar fills and OnDestroy stops all
        /// three.
        /// </summary>
        private SoundEffect expSound = new SoundEffect("BattleAddExp");
        private SoundEffect levelUpSound = new SoundEffect("BattleLevelUp");
        private SoundEffect newSkillSound = new SoundEffect("BattleNewSkill");

        /// <summary>
        /// Panels start this far to the right of their resting place and slide back.
        /// </summary>
        private const float initialRelativeX = 50;
        private const float tweenMoveXDuration = 0.3f;
        private const float delayTime = 0.1f;
        /// <summary>
        /// Seconds to fill one whole level's bar; partial fills take a proportional share.
        /// </summary>
        private const float expAddDurationPerLevel = 3f;
        private const float levelUpArrowDuration = 0.2f;

        public void SetData(BattleUnit unit, int addExp)
        {
            character = unit.Character;
            unitName.text = unit.Name;
            portrait.sprite = character.HeadSprite;
            // Strictly above 25%: with MaxHP 100, HP 25 gives false (red text) and HP 26 gives
            // true.
            hpValue = unit.HP > unit.MaxHP * 0.25f;
            mpValue = unit.MP > unit.MaxMP * 0.25f;
            textHp.text = unit.HP + " / " + unit.MaxHP;
            textMp.text = unit.MP + " / " + unit.MaxMP;
            level.text = character.Level.ToString();
            exp.SetValue(character.Exp, character.MaxExp);
            // Stays null when no book is equipped or the slot has no item.
            bookName.text = unit[EquipType.Book]?.Item?.Name;
            currentExp = character.LearningSkillNode?.CurrentExp ?? 0;
            bookExp.text = currentExp.ToString();
            injured.gameObject.SetActive(unit.Injured > 0);
            wounded.gameObject.SetActive(unit.Wounded > 0);
            poisoned.gameObject.SetActive(unit.Poisoned > 0);
            // Rounds up after scaling, so a gain of 10 with a factor of 1.25 becomes 13.
            addExp = Mathf.CeilToInt(addExp * character.GetExpFactor());
            this.addExp = addExp;
        }

        public Sequence PlayTween()
        {
            // The offsets are relative, but the tweens below move to absolute X 0, so each panel's
            // resting anchored X is assumed to be 0.
            portrait.rectTransform.anchoredPosition += Vector2.right * initialRelativeX;
            tweenName.anchoredPosition += Vector2.right * initialRelativeX;
            tweenProperty.anchoredPosition += Vector2.right * initialRelativeX;
            tweenExp.anchoredPosition += Vector2.right * initialRelativeX;
            tweenBook.anchoredPosition += Vector2.right * initialRelativeX;
            // Fully transparent white; levelUp, skillUp and background copy this so they stay
            // hidden until faded in.
            portrait.color = new Color(1, 1, 1, 0);
            tweenName.GetComponent<CanvasGroup>().alpha = 0;
            tweenProperty.GetComponent<CanvasGroup>().alpha = 0;
            tweenExp.GetComponent<CanvasGroup>().alpha = 0;
            tweenBook.GetComponent<CanvasGroup>().alpha = 0;
            tweenBookNew.GetComponent<CanvasGroup>().alpha = 0;
            levelUp.color = portrait.color;
            skillUp.color = portrait.color;
            background.color = portrait.color;
            textHp.color = hpValue ? Color.white : Color.red;
            textMp.color = mpValue ? Color.white : Color.red;
            level.color = Color.white;
            // All groups start together but carry staggered delays of 0, 0.1, 0.2, 0.3 and 0.4
            // seconds, each lasting 0.3 seconds.
            return DOTween.Sequence()
                .Join(background.DOFade(1, tweenMoveXDuration))
                .Join(DOTween.Sequence()
                    .Join(portrait.rectTransform.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(portrait.DOFade(1, tweenMoveXDuration))
                )
                .Join(DOTween.Sequence()
                    .Join(tweenName.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenName.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                .SetDelay(delayTime))
                .Join(DOTween.Sequence()
                    .Join(tweenProperty.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenProperty.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                .SetDelay(levelUpArrowDuration))
                .Join(DOTween.Sequence()
                    .Join(tweenExp.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenExp.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                .SetDelay(tweenMoveXDuration))
                .Join(DOTween.Sequence()
                    .Join(tweenBook.DOAnchorPosX(0, tweenMoveXDuration))
                    .Join(tweenBook.GetComponent<CanvasGroup>().DOFade(1, tweenMoveXDuration))
                .SetDelay(0.4f));
        }

        public Sequence PlayLevelUp()
        {
            // Copied into a local so the counter tween's getter starts from the pre-gain value.
            var currentBookExp = currentExp;
            // The book gets a share of the gain: with addExp 40 and a rate of 0.25 it rises by 10.
            var destBookExp = currentBookExp + Mathf.CeilToInt(addExp * Game.PlayData.SkillExpDistributionRate);
            var bookAddExp = this.addExp - destBookExp;

            // The bar and the book counter run in parallel; skill unlocks are checked only once
            // both finish.
            return DOTween.Sequence()
                .Join(PlayExp(bookAddExp))
                .Join(DOTween.To(
                    () => currentBookExp,
                    (n) => bookExp.text = n.ToString(),
                    destBookExp,
                    expAddDurationPerLevel
                ))
                .OnComplete(() => OnLearnSkillNew(destBookExp));
        }

        /// <summary>
        /// Builds one tween per level crossed, so each level's bar fill has its own duration and
        /// level-up callback.
        /// </summary>
        private Tween PlayExp(int addExp)
        {
            var sequence = DOTween.Sequence();

            // Gain stays within the current level: for example Exp 30 of 100 plus 20 gives one
            // 0.6-second tween to 50.
            if (character.Exp + addExp < character.MaxExp)
            {
                var time = expAddDurationPerLevel * addExp / character.MaxExp;
                sequence = sequence.Join(DOTween.To(
                    () => character.Exp,
                    n => exp.SetValue(n),
                    character.Exp + addExp,
                    time
                ));
            }
            else
            {
                var level = character.Level;
                // Experience still needed to finish the current level.
                var maxExp = character.MaxExp - character.Exp;
                var time = expAddDurationPerLevel * maxExp / character.MaxExp;

                Logger.Log(time);
                // Append, not Join, so each level's fill waits for the previous one.
                sequence = sequence.Append(DOTween.To(
                    () => character.Exp,
                    n => exp.SetValue(n),
                    character.MaxExp,
                    time
                ).OnComplete(() => OnLeveUp(character.Level + 1)));
                addExp -= maxExp;
                level++;
                maxExp = character.GetMaxExpByLevel(level);
                // Strict comparison: a remainder exactly equal to the next level's need skips the
                // loop, and the final tween fills the bar without calling OnLeveUp.
                while (addExp > maxExp)
                {
                    // Copied per iteration because maxExp changes below and the setter closure
                    // must keep this level's size.
                    var refLevelUpNeedExp = maxExp;
                    var t = DOTween.To(
                        () => 0,
                        n => exp.SetValue(n, refLevelUpNeedExp),
                        refLevelUpNeedExp,
                        expAddDurationPerLevel
                    );
                    addExp -= maxExp;
                    level++;
                    maxExp = character.GetMaxExpByLevel(level);
                    // Captures the level just reached so each callback announces its own level.
                    var refLevel = level;
                    t = t.OnComplete(() => OnLeveUp(refLevel));
                    sequence = sequence.Append(t);
                }
                // Tween for the leftover, e.g. Exp 80/100 plus 150 with 120 needed next: 20 levels
                // up, 120 fills a full bar and levels up again, and 10 remains to tween here.
                time = expAddDurationPerLevel * addExp / maxExp;
                var lastExp = maxExp;
                sequence = sequence.Append(DOTween.To(
                    () => 0,
                    n => exp.SetValue(n, lastExp),
                    addExp,
                    time
                ));
            }
            // In the level-up branch addExp now holds only the leftover, so a gain that ends
            // exactly at a level boundary plays no fill sound.
            if (addExp != 0)
            {
                sequence.OnStart(() => expSound.PlayRepeat());
                sequence.OnComplete(() => expSound.Stop());
            }
            return sequence;
        }

        [Button]
        public void Test()
        {
        }

        [Button]
        public void TestTween()
        {
            // Runs the entrance and then the experience animation on whatever SetData last set.
            PlayTween().Append(PlayLevelUp());
        }

        private void OnLearnSkillNew(int value)
        {
            // A positive count of skills made active at the new book experience shows the new
            // badge, pulses the skill-up icon and plays the sound once.
            if (character.SkillTree.CurrentActiveCount(value) > 0)
            {
                var sequence = DOTween.Sequence();
                sequence.Join(tweenBookNew.GetComponent<CanvasGroup>().DOFade(1, levelUpArrowDuration))
                    .Append(skillUp.DOFade(1, levelUpArrowDuration))
                    .Append(skillUp.DOFade(0, levelUpArrowDuration))
                    .Join(skillUp.transform.DOScaleY(1.3f, levelUpArrowDuration));
                sequence.Play();
                newSkillSound.PlayOnce();
            }
        }

        private void OnLeveUp(int level)
        {
            // The level passed in is a preview; the character's own Level is not changed here.
            this.level.text = level.ToString();
            this.level.color = Color.green;
            exp.SetValue(0, character.GetMaxExpByLevel(level));
            // Projects max HP at the new level: MaxHP 200 with 15 per level, two levels up, shows
            // 230 / 230.
            var currentHp = character.Data[CharacterProperty.MaxHP].Value + (level - character.Level) * character.GetMaxHpByLevel();
            textHp.text = currentHp + " / " + currentHp;
            textHp.color = Color.green;
            var currentMp = character.Data[CharacterProperty.MaxMP].Value + (level - character.Level) * character.GetMaxMpByLevel();
            textMp.text = currentMp + " / " + currentMp;
            textMp.color = Color.green;
            for (int i = 0; i < tweenLevelUpArrow.Length; i++)
            {
                var color = tweenLevelUpArrow[i].color;
                color.a = 0;
                // Each arrow drops 20 units and turns transparent, then rises back to Y 0 while
                // fading in.
                tweenLevelUpArrow[i].rectTransform.anchoredPosition += Vector2.down * 20;
                tweenLevelUpArrow[i].color = color;
                tweenLevelUpArrow[i].rectTransform.DOAnchorPosY(0, levelUpArrowDuration);
                tweenLevelUpArrow[i].DOFade(1, levelUpArrowDuration).SetLoops(0, LoopType.Yoyo);
            }

            var sequence = DOTween.Sequence();
            sequence.Join(levelUp.DOFade(1, levelUpArrowDuration))
                .Append(levelUp.transform.DOScaleY(1.3f, levelUpArrowDuration))
                .Join(levelUp.DOFade(0, levelUpArrowDuration))
                .OnStart(() => { levelUp.transform.localScale = Vector3.one; });
            sequence.Play();
            levelUpSound.PlayOnce();
        }

        private void OnDestroy()
        {
            // Stops the repeating experience sound, which would otherwise keep playing if the
            // widget is destroyed mid-fill.
            expSound.Stop();
            levelUpSound.Stop();
            newSkillSound.Stop();
        }
    }
}
