/*
 * Picks an Avalonia view for a data object by looking up the object's exact runtime type in a
 * table of view factories built from the supplied descriptors.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace SelmeZa.UI.DependencyInjection
{
    public class ViewLocator : IDataTemplate
    {
        #region Attributes

        private readonly Dictionary<Type, Func<Control>> __ViewsDictionary;

        #endregion

        #region Constructors

        public ViewLocator(IEnumerable<ViewLocationDescriptor> descriptors)
        {
            // ToDictionary throws if two descriptors name the same view-model type, so each view
            // model may be registered only once.
            this.__ViewsDictionary = descriptors.ToDictionary(x => x.ViewModel, x => x.Factory);
        }

        #endregion

        #region Methods


        /// <summary>
        /// Only exact types match, with no base-type fallback; Avalonia calls Build after Match
        /// returned true for the same object.
        /// </summary>
        public Control Build(object? param) => this.__ViewsDictionary[param.GetType()]();

        public bool Match(object? data)
        {
            return data is not null && this.__ViewsDictionary.ContainsKey(data.GetType());
        }

        #endregion
    }
}
