/*
 * Exports a Comment model by writing its creation date and author after a type check. The
 * constructor turns on text export and turns off the display name and additional ids for comments.
 */
using Elravo.Models.General;
using System;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Comment))]
    public class CommentConverter : ConverterBase
    {
        protected CommentConverter()
        {
            this.ExportText = true;
            this.ExportDisplayName = false;
            this.ExportAdditionalIds = false;
        }

        public override bool Convert(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
        {
            var comment = aModel as Comment;
            if (comment == null)
            {
                // This converter is mapped to Comment by its ExportClass attribute, so any other
                // model type is treated as a caller error.
                throw new ArgumentException("aModel is not of type Comment!");
            }

            // Export own properties 
            aContext.WriteDate("CreatedOn", comment.CreatedOn);
            aContext.WriteString("CreatedBy", comment.CreatedBy);
            return true;
        }
    }
}
