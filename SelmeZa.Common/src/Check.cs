namespace SelmeZa.Common
{
    /// <summary>
    /// Provides guard clauses for argument and condition validation.
    /// </summary>
    public static class Check
    {
        #region Public methods

        /// <summary>
        /// Throws <see cref="ArgumentNullException" /> when the supplied argument is <see langword="null" />.
        /// </summary>
        /// <typeparam name="T">The value type being checked.</typeparam>
        /// <param name="arg">The argument to validate.</param>
        /// <param name="userMessage">
        /// An optional relative parameter identifier used as
        /// <see cref="ArgumentException.ParamName" />.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="arg" /> is <see langword="null" />.
        /// </exception>
        public static void NotNull<T>(T arg, string userMessage = "")
        {
            // For a non-nullable value type T this comparison is never true, so the check never
            // throws for such arguments.
            if (arg == null)
            {
                // Without a custom name, the reported parameter name is the literal "arg", not the
                // caller's argument name.
                throw new ArgumentNullException(string.IsNullOrEmpty(userMessage) ? nameof(arg) : userMessage);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException" /> when the supplied condition is <see langword="false" />.
        /// </summary>
        /// <param name="condition">The condition expected to be true.</param>
        /// <param name="userMessage">
        /// An optional message included in the thrown <see cref="ArgumentException" />. When omitted, the method uses
        /// the literal text form of <paramref name="condition" />.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="condition" /> is <see langword="false" />.
        /// </exception>
        public static void Requires(bool condition, string userMessage = "")
        {
            if (!condition)
            {
                // Without a message, the exception text is the condition's string form, which at
                // this point is always "False".
                throw new ArgumentException(string.IsNullOrEmpty(userMessage) ? condition.ToString() : userMessage);
            }
        }

        /// <summary>
        /// Throws an exception of type <typeparamref name="T" /> when the supplied condition is <see langword="false" />.
        /// </summary>
        /// <typeparam name="T">The exception type to create when the condition fails.</typeparam>
        /// <param name="condition">The condition expected to be true.</param>
        /// <param name="args">Constructor arguments forwarded to the exception type.</param>
        /// <exception cref="Exception">
        /// Thrown as an instance of <typeparamref name="T" /> when <paramref name="condition" />
        /// is <see langword="false" />.
        /// </exception>
        public static void Requires<T>(bool condition, params object[] args) where T : Exception
        {
            if (!condition)
            {
                // Activator picks the constructor of T that matches the runtime types of args. If
                // none matches, a MissingMethodException is thrown instead of T.
                throw Activator.CreateInstance(typeof(T), args) as T;
            }
        }

        /// <summary>
        /// Throws an exception of type <typeparamref name="T" /> when the supplied condition is <see langword="false" />.
        /// </summary>
        /// <typeparam name="T">The exception type to create when the condition fails.</typeparam>
        /// <param name="condition">The condition expected to be true.</param>
        /// <param name="userMessage">
        /// An optional message passed to the exception constructor. When omitted, the method uses the literal text form
        /// of <paramref name="condition" />.
        /// </param>
        /// <exception cref="Exception">
        /// Thrown as an instance of <typeparamref name="T" /> when <paramref name="condition" />
        /// is <see langword="false" />.
        /// </exception>
        public static void Requires<T>(bool condition, string userMessage = "") where T : Exception
        {
            // Always forwards exactly one string, so T needs a public constructor that takes a
            // single string.
            Requires<T>(condition, new object[] { string.IsNullOrEmpty(userMessage) ? condition.ToString() : userMessage });
        }

        #endregion
    }
}
