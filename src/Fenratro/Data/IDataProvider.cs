/*
 * Stores Item records and looks them up by string id, as one record, several, a filtered list or a
 * whole dictionary, and reloads them from a resource path.
 */
using Fenratro.Resource;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenratro.Data
{
    public interface IDataProvider
    {
        void Add<T>(T item) where T : Item;

        T Get<T>(string id) where T : Item;

        List<T> Get<T>(params string[] id) where T : Item;

        List<T> Get<T>(System.Func<T, bool> filter) where T : Item;

        Dictionary<string, T> Get<T>() where T : Item;

        string GetString(string key);

        /// <summary>
        /// The path defaults to Config/TextFiles/, the same default used by all three reload
        /// methods.
        /// </summary>
        void Reset(IResourceProvider resource, string path = "Config/TextFiles/");

        void Reset<T>(IResourceProvider resource, string path = "Config/TextFiles/") where T : Item;

        Task RestAsync(IResourceProvider resource, string path = "Config/TextFiles/");
    }
}
