/*
 * Holds a parse outcome: a value when IsFailure is false, or an error when it is true. The
 * constructor is internal, so code outside this assembly builds one only through the Result
 * factories; the unused side reads as default.
 */
namespace SelmeZa.CLI.Interaction.Commands;

/// <summary>
/// A value or an error, never both.
/// </summary>
public class Result<T, E>
{
    private readonly T __Value;
    private readonly E __Error;

    internal Result(T value, E error, bool isFailure)
    {
        __Value = value;
        __Error = error;
        IsFailure = isFailure;
    }

    public bool IsFailure { get; }

    public bool IsSuccess => !IsFailure;

    public T GetValue() => __Value;

    public E GetError() => __Error;
}

public static class Result
{
    public static Result<T, E> Success<T, E>(T value) => new(value, default, false);

    public static Result<T, E> Failure<T, E>(E error) => new(default, error, true);
}
