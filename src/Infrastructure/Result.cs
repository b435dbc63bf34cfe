namespace Unity.Licensing.Infrastructure;

/// <summary>
/// The outcome of an operation: a success, or a failure with its error.
/// </summary>
public class Result
{
    Result(bool success, string error)
    {
        Success = success;
        Error = error;
    }

    public bool Success { get; }

    public string Error { get; }

    public static Result Ok() => new Result(true, null);

    public static Result Fail(string error) => new Result(false, error);

    /// <summary>
    /// Runs the next step only after a success.
    /// </summary>
    /// <returns>The next step's result, or this failure.</returns>
    public Result OnSuccess(Func<Result> next) => Success ? next() : this;

    /// <summary>
    /// Runs the action with the error only on a failure.
    /// </summary>
    /// <returns>This result.</returns>
    public Result OnFailure(Action<string> action)
    {
        if (!Success)
            action(Error);

        return this;
    }
}
