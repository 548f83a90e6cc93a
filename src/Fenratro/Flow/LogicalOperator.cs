/*
 * Two operators for combining conditions, with And as the zero default.
 */
namespace Fenratro.Flow
{
    public  enum LogicalOperator
    {
        And, Or
    }
}
