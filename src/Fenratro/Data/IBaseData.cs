/*
 * Read-only Id, Name and Description shared by data records.
 */
namespace Fenratro.Data
{
    public interface IBaseData
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }
    }
}
