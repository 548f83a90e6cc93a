using Fenratro.Resource;
using Fenratro.Utility;
using Enums.NET;

namespace Fenratro.Data
{
    public interface IAfterItemParse
    {
        void OnAfterItemParse(IResourceProvider res, IDataProvider data);
    }
}
