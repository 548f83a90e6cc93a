using System;
using System.Collections.Generic;
using Fenratro.Data;

namespace Fenratro.UI
{
	/// <summary>
	/// 藍圖目錄: 依類型列出已學會的鍛造配方
	/// </summary>
	public class BlueprintTreeController
	{
		public Action<List<TreeNode>> GenerateTreeView;

		public Action<ForgeItem> OnBlueprintChange;

		public void UpdateBlueprintTree()
		{
			AlchemyController alchemy = new AlchemyController(null);
			alchemy.LoadData(false, false, false, true);

			List<TreeNode> nodes = new List<TreeNode>();
			foreach (BluePrintType type in alchemy.GetForgeType())
			{
				TreeNode typeNode = new TreeNode()
				{
					ID = type.ToString(),
					Rank = 0,
					Name = alchemy.GetForgeTypeName(type),
				};
				foreach (ForgeItem forge in alchemy.GetForges())
				{
					if (forge.Type != type)
						continue;

					typeNode.Childrens.Add(new TreeNode()
					{
						ID = forge.Id,
						Rank = 1,
						Name = alchemy.GetForgeItemName(forge.BaseEquipId),
						ConfrimDown = () => OnBlueprintChange?.Invoke(forge),
					});
				}
				nodes.Add(typeNode);
			}
			GenerateTreeView?.Invoke(nodes);
		}
	}
}
