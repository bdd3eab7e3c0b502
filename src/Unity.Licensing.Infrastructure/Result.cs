namespace Unity.Licensing.Infrastructure
{
    /// <summary>
    /// Result
    /// Outcome of an operation: a success, or a failure carrying the error text.
    /// </summary>
    public class Result
    {
        private Result(string error)
        {
            Error = error;
        }

        public bool IsSuccess => Error == null;

        public string Error { get; }

        public static Result Ok()
        {
            return new Result(null);
        }

        public static Result Fail(string error)
        {
            // A null error becomes an empty string, so Fail(null) still reports a failure, because
            // IsSuccess only tests Error against null.
            return new Result(error ?? string.Empty);
        }

        /// <summary>
        /// Runs the next step only when this result is a success; a failure is returned unchanged.
        /// </summary>
        public Result OnSuccess(Func<Result> next)
        {
            // The next step runs only on success; the first failure in a chain passes through
            // unchanged to the end.
            return IsSuccess ? next() : this;
        }

        /// <summary>
        /// Runs the action with the error when this result is a failure, and returns this result.
        /// </summary>
        public Result OnFailure(Action<string> action)
        {
            if (!IsSuccess)
            {
                action(Error);
            }

            return this;
        }
    }
}
