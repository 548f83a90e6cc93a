/*
 * Loads the source file of every data item type and parses each one into a per-type dictionary,
 * either asynchronously or synchronously. The steps run in a fixed order: GetTypeInfo picks the
 * item types, PreLoadData fills in each entry's bytes, and ParallelCreateItem parses all types at
 * once and then replaces the shared dict in one assignment. ResetAsync reparses a single CSV type
 * into the existing dict.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using Newtonsoft.Json;
using Ninject;
using UnityEngine;

using Logger = Fenratro.Logger;

namespace Fenratro.Data {
	public class AsyncDataManager : DataManager {
		/// <summary>
		/// Per-type work record; because it is a struct, PreLoadData writes through the array index
		/// so the loaded bytes stay in the array.
		/// </summary>
		private struct ItemTypeInfo {
			public Type type;
			public bool isJson;
			public byte [] data;
		}

		public AsyncDataManager(IResourceProvider resource, [Optional] string path = "Config/TextFiles/") : base(resource, path) {
		}

		/// <summary>
		/// The provider is stored before reading because PreLoadData loads through the resource
		/// field, and Inital runs only after the new dictionary is in place.
		/// </summary>
		public override async Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/") {
			this.resource = resource;
			await ReadDataAsync(path);
			Inital();
		}

		public async Task ResetAsync<T>(IResourceProvider resource, string path = "Config/TextFiles/") where T : Item {
			var type = typeof(T);

			if (type.HasAttribute<JsonConfig>())
				throw new NotSupportedException("Json is not support !!");

			// Loading happens outside the try, so a load failure reaches the caller; a parse
			// failure is only logged and keeps the type's previous entry in dict.
			var bytes = resource.LoadBytes(path + type.Name + ".txt");
			try {
				var source = await Task.Factory.StartNew(() => new ParallelizedCsvDataSource<T>(bytes));
				dict[type] = source;
			} catch (Exception e) {
				Logger.LogError($"解析 {type.Name} 時發生錯誤 !!\r\n{e}");
			}
		}

		private async Task ReadDataAsync(string path) {
			var info = GetTypeInfo();
			// Discovery runs on the current thread; the byte loads run after
			// AsyncTools.ToMainThread, and parsing runs after AsyncTools.ToThreadPool.
			await AsyncTools.ToMainThread();

			PreLoadData(path, info);
			await AsyncTools.ToThreadPool();

			var task = new Task(() => { ParallelCreateItem(info); });
			task.Start();
			await task;
		}

		private ItemTypeInfo[] GetTypeInfo() {
			var baseType = typeof(Item);

			return baseType.Assembly.GetTypes()
			               .Select(t => new {t, isJsonConfig = t.HasAttribute<JsonConfig>()})
			               .Where(a => a.t.IsSubclassOf(baseType) && !a.t.HasAttribute<Hidden>())
			               .Select(a => new ItemTypeInfo {type = a.t, isJson = a.isJsonConfig})
			               .ToArray();
		}

		private void PreLoadData(string path, ItemTypeInfo[] result) {
			for (var i = 0; i < result.Length; i++) {
				if (result[i].isJson) {
					// JSON types ignore path: AreaItem marked JsonConfig would load
					// "Config/AreaItem.json", otherwise "Config/TextFiles/AreaItem.txt" with the
					// default path.
					result[i].data = resource.LoadBytes("Config/" + result[i].type.Name + ".json");
				} else {
                    result[i].data = resource.LoadBytes(path + result[i].type.Name + ".txt");
                }
			}
		}

		private void ParallelCreateItem(ItemTypeInfo[] result) {
			var dict = 
				new ConcurrentDictionary<Type, System.Collections.IDictionary>();
			var genericType = typeof(CsvDataSource<>);
			var parallelGenericType = typeof(ParallelizedCsvDataSource<>);

			Parallel.ForEach(result, info => {
				var type = info.type;
				var concreteType = type.HasAttribute<ParallelReadAttribute>()
					? parallelGenericType.MakeGenericType(type)
					: genericType.MakeGenericType(type);

				System.Collections.IDictionary s = null;
				try {
					if (info.isJson) {
						var json = Encoding.UTF8.GetString(info.data);
						concreteType = typeof(Dictionary<,>).MakeGenericType(typeof(string), type);
						s = JsonConvert.DeserializeObject(json, concreteType) as System.Collections.IDictionary;
					} else {
						s = Activator.CreateInstance(concreteType, info.data) as System.Collections.IDictionary;
					}
					if (!dict.TryAdd(type, s)) {
						Logger.LogError($"{type.Name} 無法加到字典中 !!");
					}
				} catch (ConvertException e) {
					Logger.LogError(
						$"解析 {type.Name} 時發生錯誤 !!\r\n行數 : {e.LineNumber}, 欄位 : {e.ColumnNumber}, 類型 = {e.FieldType.Name}, 名稱 = {e.FieldName}\r\n{e}");
				} catch (Exception e) {
					Logger.LogError($"解析 {type.Name} 時發生錯誤 !!\r\n{e}");
				}
			});
			// The set is built in a local dictionary and swapped in at the end, so readers of the
			// field see the old set until every type is done; a type whose parse threw is absent
			// from the new set.
			this.dict = dict;
		}

		protected override void ReadData(string path) {
			var result = GetTypeInfo();
			PreLoadData(path, result);
			ParallelCreateItem(result);
		}
	}
}
