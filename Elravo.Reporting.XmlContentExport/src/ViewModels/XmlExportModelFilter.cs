using Elravo.Models;
using Elravo.ModelFramework;
using Elravo.Reporting.Shared;

namespace Elravo.Reporting.XmlContentExport.ViewModels
{
    /// <summary>
    /// A simple filter rule that only allows project roots to be exported.
    /// </summary>
    public class XmlExportModelFilter : IModelFilter
    {
        /// <summary>
        /// Only IProjectRoot models are exportable.
        /// </summary>
        /// <param name="aModel">The model to check against this filter.</param>
        /// <returns>True if and only if the aModel is a project root.</returns>
        public bool IsExportable(BaseModel aModel)
        {
            // Only project roots can be selected for export.
            return aModel is IProjectRoot;
        }

        /// <summary>
        /// No model is descendable.
        /// </summary>
        /// <param name="aModel">The model to check against this filter.</param>
        /// <returns>Always false.</returns>
        public bool IsDescendable(BaseModel aModel)
        {
            // The picker never expands into children, so the whole project is always exported as
            // one unit.
            return false;
        }

        /// <summary>
        /// Every IProjectRoot is checkable.
        /// </summary>
        /// <param name="aModel">The model to check against this filter.</param>
        /// <returns>True if and only if the aModel is a project root.</returns>
        public bool IsCheckable(BaseModel aModel)
        {
            return aModel is IProjectRoot;
        }
    }
}
