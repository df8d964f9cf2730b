using System;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// Methods a to use DataTemplate based XAML with Prism.
    /// </summary>
    /// <example>
    /// The end result of this will be that you could use DataTemplates defined as XAML with Prism.
    /// </example>
    public interface IDataTemplateWrapper
    {
        /// <summary>
        /// Marks the template to use when no other wrapper applies.
        /// </summary>
        bool IsDefault { get; set; }

        /// <summary>
        /// The XAML-defined DataTemplate being wrapped.
        /// </summary>
        DataTemplate WrappedTemplate { get; set; }

        /// <summary>
        /// The type this template is selected for.
        /// </summary>
        Type Type { get; }
    }
}
