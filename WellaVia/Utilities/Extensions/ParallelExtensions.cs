/*
 * Runs Parallel.ForEach with a capped degree of parallelism: half the logical processors, at least
 * 1, or a count the caller gives. Each call blocks until every item is done.
 */
namespace WellaVia.Utilities.Extensions;

/// <summary>
///     并行扩展类
/// </summary>
public static class ParallelExtensions
{
    public static void ParallelForEach<T>(this IEnumerable<T> source, Action<T> body)
    {
        ParallelOptions opt = new();

        // Integer half of the processor count: 8 gives 4, and 1 gives 0, which is raised to 1.
        opt.MaxDegreeOfParallelism = Environment.ProcessorCount / 2 == 0 ? 1 : Environment.ProcessorCount / 2;

        Parallel.ForEach(source, opt, (variable) => { body(variable); });
    }

    public static void ParallelForEach<T>(this IEnumerable<T> source, Action<T, ParallelLoopState, long> body)
    {
        ParallelOptions opt = new();

        opt.MaxDegreeOfParallelism = Environment.ProcessorCount / 2 == 0 ? 1 : Environment.ProcessorCount / 2;

        // The index is the item's position in source, and state lets the body stop or break the
        // loop.
        Parallel.ForEach(
            source,
            opt,
            (variable, state, index) => { body(variable, state, index); }
        );
    }

    public static void ParallelForEach<T>(this IEnumerable<T> source, Action<T> body, int parallelCount)
    {
        ParallelOptions opt = new();

        // Only counts whose half truncates to zero, such as 1 or 0, become 1; any other count is
        // used as given, so 3 stays 3.
        opt.MaxDegreeOfParallelism = parallelCount / 2 == 0 ? 1 : parallelCount;

        Parallel.ForEach(source, opt, (variable) => { body(variable); });
    }
}
