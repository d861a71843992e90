/*
 * Exposes an integer priority; OrderByPriority puts lower values first.
 */
namespace TalreTec;

public interface IHasPriority
{
    int Priority { get; }
}
