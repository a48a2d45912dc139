/*
 * Exports a Spot with its text, plus X and Y from the position of an attached diagram item model.
 */
using System;
using Elravo.ModelFramework;
using Elravo.Models.Worlds;
using QuataTro.StaticUtils;
using Elravo.Wpf.Framework.Diagram.Model;
namespace Elravo.Reporting.XmlContentExport.Converters {
	[ExportClass( typeof( Spot ) )]
	class SpotConverter : ConverterBase {
		protected SpotConverter() { ExportText = true; }
		public override bool Convert( BaseModel aModel, ExportContext aContext ) {
			Spot spot = aModel as Spot;
			if ( spot == null ) {
				throw new ArgumentException( "aModel is not of type Spot!" );
			}
			AttachedModel attachedModel;
			// X and Y are omitted when nothing is attached under the DiagramItemModel type info,
			// since TryGetValue then leaves attachedModel null.
			spot.AttachedModels.TryGetValue( TypeInfoManager.GetTypeInfo( typeof( DiagramItemModel ) ), out attachedModel );
			DiagramItemModel diagramItemModel = attachedModel as DiagramItemModel;
			if ( attachedModel != null && diagramItemModel != null ) {
				aContext.AddProperty( "X", diagramItemModel.Position.X );
				aContext.AddProperty( "Y", diagramItemModel.Position.Y );
			}
			return true;
		}
	}
}
