using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 任務提示訊息: 滑入, 停留, 淡出
	/// </summary>
	public class WgQuestTipMessagePanel : MonoBehaviour
	{
		[SerializeField]
		private Text questName;

		[SerializeField]
		private Text eventName;

		private float startPositionX;
		private float endPositionX;
		private float slideInTime;
		private float effectTime;
		private float delayTime;

		public Action callNext;

		public Action<WgQuestTipMessagePanel> onAnimationEnd;

		private RectTransform Rect => GetComponent<RectTransform>();

		public void SetData(string name, string evt)
		{
			if (questName != null)
			{
				questName.text = name;
			}
			if (eventName != null)
			{
				eventName.text = evt;
			}
		}

		public void SetAnimationParameters(float startPositionX, float endPositionX, float slideInTime, float effectTime, float delayTime)
		{
			this.startPositionX = startPositionX;
			this.endPositionX = endPositionX;
			this.slideInTime = slideInTime;
			this.effectTime = effectTime;
			this.delayTime = delayTime;
		}

		public void SetPosition(float x)
		{
			Rect.anchoredPosition = new Vector2(x, Rect.anchoredPosition.y);
		}

		/// <summary>
		/// 新訊息進來時往上移一格
		/// </summary>
		public void MoveUp()
		{
			Rect.anchoredPosition += new Vector2(0f, Rect.rect.height);
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void DoAnimation()
		{
			SetPosition(startPositionX);
			Rect.DOAnchorPosX(endPositionX, slideInTime).OnComplete(() =>
			{
				callNext?.Invoke();
				var sequence = DOTween.Sequence();
				sequence.AppendInterval(delayTime);
				var canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup != null)
				{
					sequence.Append(canvasGroup.DOFade(0f, effectTime));
				}
				else
				{
					sequence.AppendInterval(effectTime);
				}
				sequence.OnComplete(() => onAnimationEnd?.Invoke(this));
			});
		}
	}
}
