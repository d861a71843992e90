namespace TalreTec.Mvvm
{
    public static class WeakReferenceExtensions
    {
        /// <summary>
        /// Gets the target if it's still alive, otherwise null.
        /// </summary>
        /// <typeparam name="TTarget">The target type.</typeparam>
        /// <param name="reference">The reference.</param>
        public static TTarget TryGetTarget<TTarget>(this System.WeakReference<TTarget> reference) where TTarget : class
        {
            // Starts as null so a dead target or a null reference both yield null; the
            // null-conditional call skips TryGetTarget when the reference itself is null.
            var returnValue = default(TTarget);
            reference?.TryGetTarget(out returnValue);

            return returnValue;
        }
    }
}
