using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class ZoneMasterController
{
	private readonly Dictionary<ZoneProperty, object> startValues = new Dictionary<ZoneProperty, object>();

	/// <summary>
	/// 轉場中推進計時，把所選屬性由轉場開始時的值內插到區域設定值（非數值型別在轉場結束時設定）
	/// </summary>
	private void UpdateAsTime()
	{
		if (TransitionMode == ZoneTransitionMode.NoZone)
		{
			return;
		}
		float delta = ZoneConfig.UseFixedTime ? Time.fixedDeltaTime : Time.deltaTime;
		if (CrossZoneDelayCounter > 0f)
		{
			CrossZoneDelayCounter -= delta;
			return;
		}

		float timer;
		if (TransitionMode == ZoneTransitionMode.TransitionIn)
		{
			timer = ZoneConfig.TimerIn;
			ZoneConfig.TimerIn += delta;
		}
		else
		{
			timer = ZoneConfig.TimerOut;
			ZoneConfig.TimerOut += delta;
		}
		if (timer == 0f)
		{
			startValues.Clear();
		}
		float t = ZoneConfig.TransitionTime > 0f ? Mathf.Clamp01((timer + delta) / ZoneConfig.TransitionTime) : 1f;
		float eased = ZoneConfig.TransitionCurveIn != null && ZoneConfig.TransitionCurveIn.length > 0 ? ZoneConfig.TransitionCurveIn.Evaluate(t) : t;

		foreach (ZoneProperty ZC in ZoneConfig.Selected)
		{
			var component = ZC.OwnerGameObject.GetComponent(ZC.Parent_Component);
			if (component == null)
			{
				continue;
			}
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase;
			var field = component.GetType().GetField(ZC.Property_Name, flags);
			var property = field == null ? component.GetType().GetProperty(ZC.Property_Name, flags) : null;
			if (field == null && (property == null || !property.CanWrite))
			{
				continue;
			}
			if (!startValues.TryGetValue(ZC, out var start))
			{
				start = field != null ? field.GetValue(component) : property.GetValue(component, noVals);
				startValues[ZC] = start;
			}

			object value;
			switch (ZC.Property_Type)
			{
				case "System.Single":
					value = Mathf.Lerp((float)start, ZC.Property_Value_Float, eased);
					break;
				case "System.Int32":
					value = Mathf.RoundToInt(Mathf.Lerp((int)start, ZC.Property_Value_Int, eased));
					break;
				case "UnityEngine.Color":
					value = Color.Lerp((Color)start, ZC.Property_Value_Color, eased);
					break;
				case "UnityEngine.Vector2":
					value = Vector2.Lerp((Vector2)start, ZC.Property_Vector_2, eased);
					break;
				case "UnityEngine.Vector3":
					value = Vector3.Lerp((Vector3)start, ZC.Property_Vector_3, eased);
					break;
				case "UnityEngine.Vector4":
					value = Vector4.Lerp((Vector4)start, ZC.Property_Vector_4, eased);
					break;
				default:
					if (t < 1f)
					{
						continue;
					}
					value = ZC.Property_Value;
					break;
			}

			if (field != null)
			{
				field.SetValue(component, value);
			}
			else
			{
				property.SetValue(component, value, noVals);
			}
			ZC.ReachedValue = t >= 1f;
		}
	}
}
