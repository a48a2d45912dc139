/*
 * Exports a Jump with its text and a display name that StoryHelper.GetJumpName builds, not a
 * localized one. Convert then writes a Target element that references the target's current model
 * and its pin.
 */
using System;
using Elravo.Models.Story;
using Elravo.Models.Story.Tools;
using Elravo.ModelFramework;
namespace Elravo.Reporting.XmlContentExport.Converters {
	[ExportClass( typeof( Jump ), ExportName = "Jump" )]
	public class JumpConverter : ConverterBase {
		protected JumpConverter() {
			ExportText = true;
			ExportDisplayName = true;
			LocalizableDisplayName = false;
		}

		protected override String GetDisplayName( BaseModel aModel ) {
			return StoryHelper.GetJumpName( aModel as Jump );
		}

		public override bool Convert( BaseModel aModel, ExportContext aContext ) {
			Jump jump = aModel as Jump;
			if ( jump == null ) {
				throw new ArgumentException( "aModel is not of type Jump" );
			}
			aContext.Begin( "Target" );
			aContext.AddGuidRefProperty( "GuidRef", jump.Target.CurrentModel.Guid );
			aContext.AddGuidRefProperty( "PinRef", jump.TargetPinReference.Guid );
			aContext.End();
			return true;
		}
	}
}
