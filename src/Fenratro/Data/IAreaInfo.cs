namespace Fenratro.Data
{
	public interface IAreaInfo : IMapInfoBase
	{
	}
}
