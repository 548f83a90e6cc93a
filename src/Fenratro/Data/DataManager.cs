using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fenratro.Resource;

namespace Fenratro.Data
{
	/// <summary>
	/// 資料表管理: 每個 Item 子類一張表 (Id -&gt; 列)
	/// </summary>
	public class DataManager : IDataProvider
	{
		protected IResourceProvider resource;
		protected IDictionary<Type, IDictionary> dict = new Dictionary<Type, IDictionary>();

		private static readonly Dictionary<Type, List<(MemberInfo, MemberInfo, Type)>> links = new Dictionary<Type, List<(MemberInfo, MemberInfo, Type)>>();

		public DataManager(IResourceProvider resource, string path = "Config/TextFiles/")
		{
			this.resource = resource;
			ReadData(path);
			Inital();
		}

		/// <summary>
		/// 讀取所有資料表 (不含連結)
		/// </summary>
		protected virtual void ReadData(string path)
		{
			var result = new Dictionary<Type, IDictionary>();
			foreach (var type in typeof(Item).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Item)) && !t.IsDefined(typeof(Hidden), false)))
			{
				result[type] = CreateSource(type, resource.LoadBytes(path + type.Name + ".txt"));
			}
			dict = result;
		}

		private static IDictionary CreateSource(Type type, byte[] data)
		{
			return (IDictionary)Activator.CreateInstance(typeof(CsvDataSource<>).MakeGenericType(type), data);
		}

		/// <summary>
		/// 填入 [LinkTo] 指向的資料, 再呼叫 IAfterItemParse
		/// </summary>
		protected void Inital()
		{
			foreach (var table in dict.Values.ToArray())
			{
				if (table == null)
					continue;
				foreach (var item in table.Values)
					Link(item);
			}
			foreach (var table in dict.Values.ToArray())
			{
				if (table == null)
					continue;
				foreach (var item in table.Values.OfType<IAfterItemParse>().ToArray())
					AfterItemParse(item);
			}
		}

		private void AfterItemParse(IAfterItemParse item)
		{
			try
			{
				item.OnAfterItemParse(resource, this);
			}
			catch (Exception e)
			{
				Logger.LogError($"{item.GetType().Name} {((Item)item).Id} OnAfterItemParse 發生錯誤 !!\r\n{e}");
			}
		}

		private void Link(object item)
		{
			foreach (var (member, target, targetType) in GetLinks(item.GetType()))
			{
				var ids = GetValue(member, item) as string;
				if (string.IsNullOrEmpty(ids))
					continue;

				if (typeof(IList).IsAssignableFrom(targetType) && targetType.IsGenericType)
				{
					var elementType = targetType.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance(targetType);
					foreach (var id in ids.Split(','))
					{
						var linked = Find(elementType, id.Trim());
						if (linked != null)
							list.Add(linked);
					}
					SetValue(target, item, list);
				}
				else
				{
					SetValue(target, item, Find(targetType, ids.Trim()));
				}
			}
		}

		/// <summary>
		/// 型別中帶 [LinkTo] 的成員: (Id 成員, 目標成員, 目標型別)
		/// </summary>
		private static List<(MemberInfo, MemberInfo, Type)> GetLinks(Type type)
		{
			lock (links)
			{
				if (links.TryGetValue(type, out var result))
					return result;

				const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				result = new List<(MemberInfo, MemberInfo, Type)>();
				foreach (var member in type.GetMembers(flags))
				{
					var attr = member.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType == typeof(LinkToAttribute));
					if (attr == null)
						continue;
					var name = (string)attr.ConstructorArguments[0].Value;
					var target = (MemberInfo)type.GetProperty(name, flags) ?? type.GetField(name, flags);
					if (target != null)
						result.Add((member, target, target is PropertyInfo p ? p.PropertyType : ((FieldInfo)target).FieldType));
				}
				links[type] = result;
				return result;
			}
		}

		private static object GetValue(MemberInfo member, object obj)
		{
			if (member is PropertyInfo p)
				return p.GetIndexParameters().Length == 0 && p.CanRead ? p.GetValue(obj) : null;
			return (member as FieldInfo)?.GetValue(obj);
		}

		private static void SetValue(MemberInfo member, object obj, object value)
		{
			if (member is PropertyInfo p)
			{
				if (p.CanWrite)
					p.SetValue(obj, value);
			}
			else
			{
				((FieldInfo)member).SetValue(obj, value);
			}
		}

		/// <summary>
		/// 在 type 及其子類的表中找 id
		/// </summary>
		private object Find(Type type, string id)
		{
			if (dict.TryGetValue(type, out var table) && table != null && table.Contains(id))
				return table[id];
			foreach (var pair in dict)
			{
				if (pair.Value != null && type.IsAssignableFrom(pair.Key) && pair.Value.Contains(id))
					return pair.Value[id];
			}
			return null;
		}

		public void Add<T>(T item) where T : Item
		{
			var type = item.GetType();
			if (!dict.TryGetValue(type, out var table) || table == null)
			{
				table = CreateSource(type, null);
				dict[type] = table;
			}
			table[item.Id] = item;
		}

		public T Get<T>(string id) where T : Item
		{
			if (id == null)
				return null;
			return Find(typeof(T), id) as T;
		}

		public List<T> Get<T>(params string[] id) where T : Item
		{
			return id.Select(Get<T>).Where(i => i != null).ToList();
		}

		public List<T> Get<T>(Func<T, bool> filter) where T : Item
		{
			return Get<T>().Values.Where(filter).ToList();
		}

		public Dictionary<string, T> Get<T>() where T : Item
		{
			if (dict.TryGetValue(typeof(T), out var table) && table is Dictionary<string, T> own
			    && !dict.Keys.Any(t => t != typeof(T) && typeof(T).IsAssignableFrom(t)))
				return own;

			var result = new Dictionary<string, T>();
			foreach (var pair in dict)
			{
				if (pair.Value != null && typeof(T).IsAssignableFrom(pair.Key))
				{
					foreach (DictionaryEntry entry in pair.Value)
						result[(string)entry.Key] = (T)entry.Value;
				}
			}
			return result;
		}

		/// <summary>
		/// 字串表
		/// </summary>
		public string GetString(string key)
		{
			var item = Get<StringTableItem>(key);
			return item != null ? item.StringValue : string.Empty;
		}

		public void Reset(IResourceProvider resource, string path = "Config/TextFiles/")
		{
			this.resource = resource;
			ReadData(path);
			Inital();
		}

		public void Reset<T>(IResourceProvider resource, string path = "Config/TextFiles/") where T : Item
		{
			this.resource = resource;
			var table = new CsvDataSource<T>(resource.LoadBytes(path + typeof(T).Name + ".txt"));
			dict[typeof(T)] = table;
			foreach (var item in table.Values)
				Link(item);
			foreach (var item in table.Values.OfType<IAfterItemParse>())
				AfterItemParse(item);
		}

		public virtual Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/")
		{
			Reset(resource, path);
			return Task.CompletedTask;
		}
	}
}
