/*
 * A saver exposes its Path, saves itself, and loads from a Stream.
 */
using System.IO;

namespace Fenratro.Events
{
    public interface IFileSaver
    {
        string Path { get; }

        void Save();

        void Load(Stream stream);
    }
}
