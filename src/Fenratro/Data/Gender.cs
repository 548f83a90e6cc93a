using EnumsNET;

namespace Fenratro.Data
{
    public enum Gender
    {
        None,
        Male,//男性
        Female,//女性
        Child//孩童
    }
}
