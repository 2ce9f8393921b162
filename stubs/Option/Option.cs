// Stand-in for the Functional.Option package, which the package registry does not serve.
namespace Functional.Option
{
    public static class Option
    {
        public static Option<T> Create<T>(T value) => new Option<T>(value);
    }

    public struct Option<T>
    {
        internal Option(T value)
        {
            Value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value { get; }
    }
}
