using System;
using System.Collections.Generic;

/// <summary>Zone Controller Engine：一個元件可由區域控制的屬性與方法</summary>
[Serializable]
public class ComponentDescription
{
	public bool Blessed;

	public string ComponentName;

	public List<ZoneProperty> ComponentProperties;

	public List<ZoneMethod> ComponentMethods;

	public string HoldingComponent;
}
