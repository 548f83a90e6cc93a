/*
 * One prompt node above a target. SetNode fills the key label, description and icon and activates
 * the node; SlideTo snaps back to the local position recorded in Awake, then tweens with DOTween
 * to the given point over slideSpeed seconds; OnEntityClose switches between the text group and
 * the icon.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTargetEntityNode : UIWidget
	{
		[SerializeField]
		private GameObject keyTextGroup;
		//按鍵名稱
		[SerializeField]
		private Text keyText;
		//按鍵說明
		[SerializeField]
		private Text keyDescText;
		//按鍵Icon
		[SerializeField]
		private Image keyImage;
		[SerializeField]
		private float slideSpeed = 0.5f;

		//場景上的初始令牌座標
		private Vector3 localPosition = Vector3.zero;

		protected override void Awake()
		{
			base.Awake();
			localPosition = transform.localPosition;
		}

		//设置目标节点
		public void SetNode(string keyName, string keyDesc,Sprite sprite)
		{
			if (keyText != null)
			{
				keyText.text = keyName;
			}

			if (keyDescText != null)
			{
				keyDescText.text = keyDesc;
			}
			if (keyImage!= null)
			{
				keyImage.overrideSprite = sprite;
			}
			gameObject.SetActive(true);
		}

		//目标接近关闭
		public void OnEntityClose(bool isClose)
		{
			// true shows the key text and hides the icon, false does the reverse; both fields must
			// be assigned, since there is no null check here.
			keyTextGroup.gameObject.SetActive(isClose);
			keyImage.gameObject.SetActive(!isClose);
		}

		public void SlideTo(Vector3 position)
		{
			// Resetting to the Awake position means every slide starts from the same origin, even
			// when called mid-tween.
			transform.localPosition = localPosition;
            Sequence sequence = DOTween.Sequence();
			// The sequence is freed automatically once it completes.
			sequence.SetAutoKill();
			Tweener tweener = transform.DOLocalMove(position, slideSpeed, false);
			sequence.Append(tweener);
			sequence.Play();
		}
	}
}
