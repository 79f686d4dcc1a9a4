/*
 * Checks whether a property-changed notification covers a given property name.
 */
namespace System.ComponentModel
{
    public static class ComponentModelExtensions
    {
        /// <summary>
        /// A null or empty name signals that all properties changed, so it matches any name.
        /// </summary>
        public static bool IsFor(this PropertyChangedEventArgs args, string propertyName)
            => string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == propertyName;
    }
}
