/*
 * Hook that receives the resource and data providers after an item is parsed.
 */
using Fenratro.Resource;
using Fenratro.Utility;
using EnumsNET;

namespace Fenratro.Data
{
    public interface IAfterItemParse
    {
        void OnAfterItemParse(IResourceProvider res, IDataProvider data);
    }
}
