/*
 * Exports an Entity with its text and no properties of its own. Convert only checks the model
 * type, throws ArgumentException otherwise, and reports success.
 */
using System;
using Elravo.Models.Entities;
using Elravo.ModelFramework;
namespace Elravo.Reporting.XmlContentExport.Converters {
	[ExportClass( typeof( Entity ) )]
	public class EntityConverter : ConverterBase {
		protected EntityConverter() { ExportText = true; }
		public override bool Convert( BaseModel aModel, ExportContext aContext ) {
			Entity entity = aModel as Entity;
			if ( entity == null ) {
				throw new ArgumentException( "aModel is not of type Entity!" );
			}
			return true;
		}
	}
}
