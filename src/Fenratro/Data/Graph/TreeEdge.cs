/*
 * A QuikGraph edge joining a source and target node; Id joins their ids with an arrow, shows null
 * ends as empty text, and is left out of JSON.
 */
using FileHelpers;
using Newtonsoft.Json;
using QuikGraph;

namespace Fenratro.Data.Graph
{
    public class TreeEdge<T> : IEdge<T> where T:BaseNode
    {
        [JsonIgnore]
        public string Id { get { return $"{Source?.Id}->{Target?.Id}"; } }
        public TreeEdge()
        {

        }
        public TreeEdge(T source, T target)
        {
            Source = source;
            Target = target;
        }
        public T Source { get; set; }
        public T Target { get; set; }
    }
}
