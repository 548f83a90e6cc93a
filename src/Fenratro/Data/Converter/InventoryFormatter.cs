/*
 * Rebuilds an Inventory from a MessagePack array by adding each decoded InventoryEx together with
 * its own Count. Create ignores the element count.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using Fenratro.Utility;

namespace Fenratro.Data.Converter
{
	public class InventoryFormatter : CollectionFormatterBase<InventoryEx, Inventory>
	{
		protected override void Add(Inventory collection, int index, InventoryEx value)
		{
			collection.Add(value, value.Count);
		}

		protected override Inventory Create(int count)
		{
			return new Inventory();
		}
	}
}
