/*
 * Async handler contracts: one only completes a task, the other yields a result.
 */
namespace TalreTec;

using System.Threading.Tasks;

public interface IHandler<in TInput>
{
    Task ExecuteAsync(TInput input);
}

public interface IHandler<in TInput, TResult>
{
    Task<TResult> ExecuteAsync(TInput input);
}
