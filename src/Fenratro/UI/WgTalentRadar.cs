/*
 * Draws a radar chart of talent values. Each TalentProperty gets a point image placed along its
 * own direction from startTransform, and a line image joining that point to the next talent's
 * point. Awake builds a node for every enum value, links the nodes into a ring from the serialized
 * settings, and creates every image at the origin. SetData scales each value by maxLength / Max
 * and then moves the points and stretches the lines.
 */
using EnumsNET;
using Fenratro.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgTalentRadar : UIWidget
	{
		[SerializeField]
		private TalentSetting[] settings;

		[SerializeField]
		[DisplayName("感悟點數的點點圖")]
		private Sprite pointImage;

		[SerializeField]
		[DisplayName("當該感悟點數滿的時候，在畫面上的最大長度")]
		private float maxLength = 100;

		[SerializeField]
		private Sprite lineImage;

		[SerializeField]
		[DisplayName("點與線的父物件兼所有感悟點0的時候的點點起始位置")]
		private Transform startTransform;

		/// <summary>
		/// Screen length of one talent point; set in SetData.
		/// </summary>
		private float unitLength = 1f;
		private Dictionary<TalentProperty, RadarTalentData> talents;
		private ITalnetRadar radar;

		/// <summary>
		/// One node per talent, linked both ways to its neighbours so the connecting lines can be
		/// drawn.
		/// </summary>
		private class RadarTalentData
		{
			public TalentProperty talentType;
			public Vector3 direction;
			public Image point;
			public Image line;
			public RadarTalentData prevTalent;
			public RadarTalentData nextTalent;
		}

		[System.Serializable]
		public struct TalentSetting
		{
			[DisplayName("這個感悟類型")]
			public TalentProperty talentType;

			[DisplayName("感悟點點的結束位置(只取方向)")]
			public Transform transform;

			[DisplayName("下一個個感悟類型(連線用)")]
			public TalentProperty nextType;
		}

		protected override void Awake()
		{
			talents = new Dictionary<TalentProperty, RadarTalentData>();

			// Every enum member gets a node, even those missing from settings, so the dictionary
			// lookups below always find an entry.
			foreach (TalentProperty type in System.Enum.GetValues(typeof(TalentProperty)))
			{
				talents.Add(type, new RadarTalentData());
				talents[type].talentType = type;
			}

			foreach (TalentSetting setting in settings)
			{
				var type = setting.talentType;
				// Only the direction from the start to the setting's transform is kept; the
				// distance is discarded.
				Vector3 pt = setting.transform.position - startTransform.position;

				talents[type].direction = pt.normalized;
				talents[type].nextTalent = talents[setting.nextType];
				// Linking in both directions lets SetData redraw the line arriving at a point as
				// well as the one leaving it.
				talents[setting.nextType].prevTalent = talents[type];
			}

			foreach (TalentProperty type in System.Enum.GetValues(typeof(TalentProperty)))
			{
				// A talent with no link points to itself, so its line has zero length.
				if (talents[type].nextTalent == null)
				{
					talents[type].nextTalent = talents[type];
				}

				if (talents[type].prevTalent == null)
				{
					talents[type].prevTalent = talents[type];
				}

				talents[type].point = new GameObject($"[{type.ToString()}]").AddComponent<Image>();
				talents[type].point.sprite = pointImage;
				talents[type].point.SetNativeSize();
				talents[type].point.transform.SetParent(startTransform);
				talents[type].point.transform.localPosition = Vector3.zero;

				talents[type].line = new GameObject($"{type.ToString()}_{talents[type].nextTalent.talentType.ToString()}")
					.AddComponent<Image>();
				talents[type].line.sprite = lineImage;
				talents[type].line.SetNativeSize();
				talents[type].line.transform.SetParent(startTransform);
				talents[type].line.transform.localPosition = Vector3.zero;
				// Lines start at zero width until SetData places them.
				talents[type].line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
			}
		}

		public void SetData(ITalnetRadar talnetRadar)
		{
			this.radar = talnetRadar;
			// With maxLength 100 and Max 20, each talent point is 5 units long.
			this.unitLength = maxLength / talnetRadar.Max;
			foreach (var member in EnumsNET.Enums.GetMembers<TalentProperty>())
			{
				var type = member.Value;
				SetPoint(type);
				// The point has just moved, so both its outgoing line and the previous talent's
				// line into it are redrawn. After the loop, every line therefore matches the final
				// points whatever the enum order.
				SetLine(type);
				SetLine(talents[type].prevTalent.talentType);
			}
		}

		private void SetPoint(TalentProperty type)
		{
			int value = radar.Values[type];
			var ptOnRadar = Vector3.zero;
			ptOnRadar = talents[type].direction * (unitLength * value);

			talents[type].point.transform.localPosition = ptOnRadar;
		}

		private void SetLine(TalentProperty type)
		{
			Vector3 thisPos = talents[type].point.transform.localPosition;
			Vector3 nextPos = talents[type].nextTalent.point.transform.localPosition - thisPos;

			// The line is centred between the two points, turned to face the next one, and
			// stretched to their distance. Points at (0,0) and (30,40) give a 50-unit line centred
			// at (15,20).
			talents[type].line.transform.localPosition = thisPos + nextPos * 0.5f;
			talents[type].line.transform.right = nextPos.normalized;
			talents[type].line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nextPos.magnitude);
		}
	}
}
