using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using FileHelpers;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	/// <summary>
	/// 讀取以 tab 分隔的資料表 (第一行為欄位名稱), 以 Id 為鍵
	/// </summary>
	public class CsvDataSource<T> : Dictionary<string, T> where T : Item
	{
		private class Column
		{
			public MemberInfo member;
			public Type type;
			public ConverterBase converter;
		}

		public CsvDataSource(byte[] data) : this(data, false)
		{
		}

		protected CsvDataSource(byte[] data, bool parallel)
		{
			if (data == null)
				return;

			var lines = Encoding.UTF8.GetString(data).TrimStart('\uFEFF').Split('\n')
				.Select(l => l.TrimEnd('\r')).ToArray();
			if (lines.Length == 0)
				return;

			var columns = lines[0].Split('\t').Select(GetColumn).ToArray();
			var rows = new T[lines.Length];

			if (parallel)
				Parallel.For(1, lines.Length, i => rows[i] = ParseLine(columns, lines[i], i + 1));
			else
				for (int i = 1; i < lines.Length; i++)
					rows[i] = ParseLine(columns, lines[i], i + 1);

			foreach (var row in rows)
			{
				if (row != null)
					this[row.Id] = row;
			}
		}

		private static Column GetColumn(string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
			name = name.Trim();
			MemberInfo member = typeof(T).GetProperties(flags).FirstOrDefault(p => p.Name == name && p.CanWrite);
			Type type = (member as PropertyInfo)?.PropertyType;
			if (member == null)
			{
				member = typeof(T).GetFields(flags).FirstOrDefault(f => f.Name == name);
				type = (member as FieldInfo)?.FieldType;
			}
			if (member == null)
				return null;

			var attr = member.GetCustomAttribute<FieldConverterAttribute>();
			return new Column {member = member, type = type, converter = attr?.Converter};
		}

		private static T ParseLine(Column[] columns, string line, int lineNumber)
		{
			if (string.IsNullOrWhiteSpace(line))
				return null;

			var cells = line.Split('\t').Concat(Enumerable.Repeat(string.Empty, columns.Length)).ToArray();
			var item = (T)Activator.CreateInstance(typeof(T), true);
			for (int c = 0; c < columns.Length; c++)
			{
				var column = columns[c];
				if (column == null || cells[c].Length == 0 && column.type != typeof(string))
					continue;

				object value;
				try
				{
					value = column.converter != null
						? column.converter.StringToField(cells[c])
						: Convert(cells[c], column.type);
				}
				catch (Exception e)
				{
					throw new ConvertException(cells[c], column.type, e.Message, lineNumber, c + 1, column.member.Name, e);
				}

				if (column.member is PropertyInfo p)
					p.SetValue(item, value);
				else
					((FieldInfo)column.member).SetValue(item, value);
			}
			return string.IsNullOrEmpty(item.Id) ? null : item;
		}

		private static object Convert(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text.Trim(), true);
			if (type == typeof(bool))
				return text.Trim() == "1" || (text.Trim() != "0" && bool.Parse(text.Trim()));
			if (typeof(IConvertible).IsAssignableFrom(type))
				return System.Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
			return JsonConvert.DeserializeObject(text, type);
		}
	}
}
