/*
 * Exports Dialog models through the base section layout, with ExportText switched on; Convert only
 * checks that the model is a Dialog.
 */
using Elravo.Models.Story;
using Elravo.ModelFramework;

namespace Elravo.Reporting.XmlContentExport.Converters
{
	[ExportClass(typeof (Dialog))]
	public class DialogConverter : ConverterBase
	{
		protected DialogConverter()
		{
			// we need to export the text
			ExportText = true;
		}

		public override bool Convert(BaseModel aModel, ExportContext aContext)
		{
			Dialog dialog = aModel as Dialog;
			if (dialog == null)
				throw new System.ArgumentException("aModel is not of type Dialog");


			return true;
		}
	}
}
