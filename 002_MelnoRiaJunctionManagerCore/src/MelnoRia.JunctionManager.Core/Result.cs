/*
 * Outcome type that pairs a success flag and a value with a list of problem messages. The
 * covariant interface lets a result of a derived type be used where a base-type result is
 * expected.
 */
namespace MelnoRia.JunctionManager.Core
{
    using System.Collections.Generic;

    public interface IResult
    {
        bool Success { get; }
        List<string> Problems { get; }
    }

    public interface IResult<out T> : IResult
    {
        T Value { get; }
    }

    public class Result<T> : IResult<T>
    {
        /// <summary>
        /// A single problem becomes a one-item list, so a null problem still produces a list with
        /// one null entry.
        /// </summary>
        public Result(bool success, T value, string problem)
            : this(success, value, new List<string> { problem })
        {
        }

        public Result(bool success, T value, List<string> problems)
        {
            Success = success;
            Value = value;
            Problems = problems;
        }

        public bool Success { get; private set; }
        public List<string> Problems { get; private set; }
        public T Value { get; private set; }
    }
}
