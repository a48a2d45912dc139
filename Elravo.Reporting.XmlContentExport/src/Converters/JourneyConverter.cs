/*
 * Exports a Journey as a Settings block followed by a JourneyPoints collection. Each point records
 * its type, how it is reached, a reference to its target, its texts and ids, and its own Settings
 * block. Setting values are read through JourneyManager, and optional parts (a background image or
 * color) are written only when the matching mode selects them. Journey settings reuse the
 * point-settings writer and add the transition mode. Pin export is switched off in the
 * constructor.
 */
using Elravo.Editor.Journeys;
using Elravo.ModelFramework.Utils;
using Elravo.Models.Journeys;
using System;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Journey))]
    public class JourneyConverter : ConverterBase
    {
        public JourneyConverter()
        {
            this.ExportPins = false;
        }

        public override bool Convert(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
        {
            var journey = aModel as Journey;
            if (journey == null)
            {
                throw new ArgumentException("aModel must be of type Journey!");
            }

            aContext.Begin("Settings");
            WriteJourneySettings(aContext, journey.JourneySettings);
            aContext.End();

            // An empty point list produces no JourneyPoints element at all, rather than an empty
            // one.
            if (journey.JourneyPoints.Count > 0)
            {
                aContext.WriteCollection(journey.JourneyPoints, "JourneyPoints", (ExportContext aCtx, object aPoint) => WriteJourneyPoint(aCtx, aPoint as JourneyPoint));
            }
            return true;
        }

        private static void WriteJourneyPoint(ExportContext aContext, JourneyPoint aPoint)
        {
            aContext.Begin("JourneyPoint");

            aContext.AddProperty("Type", aPoint.JourneyPointType);
            aContext.AddProperty("ReachedBy", aPoint.ReachedByActionType);

            var target = aPoint.ModelReference.Model;
            aContext.Begin("Target");
            // Pin-like targets (Pin, Execution, FlowFragmentPin) are referenced through their
            // owning parent plus the pin's own id. Every other target is referenced directly by
            // its id.
            if (aPoint.JourneyPointType == JourneyPointTypes.Pin ||
                aPoint.JourneyPointType == JourneyPointTypes.Execution ||
                aPoint.JourneyPointType == JourneyPointTypes.FlowFragmentPin)
            {
                aContext.AddGuidRefProperty("GuidRef", target.Parent.Id);
                aContext.AddGuidRefProperty("PinRef", target.Id);
            }
            else
            {
                aContext.AddGuidRefProperty("GuidRef", target.Id);
            }
            aContext.End();

            aContext.WriteLocalizedText(aPoint, Elravo.ModelFramework.DiagramItem.TextProperty);
            aContext.WriteString("ExternalId", aPoint.ExternalId);
            aContext.WriteString("ShortId", aPoint.GetFormattedShortId());

            aContext.Begin("Settings");
            WriteJourneyPointSettings(aContext, aPoint.JourneyPointSettings);
            aContext.End();

            aContext.End();
        }

        /// <summary>
        /// Every mode is written as its enum name. The image reference and the color are added only
        /// when their mode is Image or Color, respectively.
        /// </summary>
        private static void WriteJourneyPointSettings(ExportContext aContext, IJourneyPointSettings aSettings)
        {
            //BackgroundImageMode
            var mode = JourneyManager.GetBackgroundImageMode(aSettings);
            aContext.WriteString("BackgroundImageMode", mode.ToString());
            if (mode == JourneyPointBackgroundImageModes.Image)
            {
                aContext.WriteNamedModelReference(JourneyManager.GetBackgroundImage(aSettings), "BackgroundImage");
            }

            //BackgroundImagePositioningMode
            var imgPosMode = JourneyManager.GetBackgroundImagePositioningMode(aSettings);
            aContext.WriteString("BackgroundImagePositioningMode", imgPosMode.ToString());

            // BackgroundColorMode
            var colorMode = JourneyManager.GetBackgroundColorMode(aSettings);
            aContext.WriteString("BackgroundColorMode", colorMode.ToString());
            if (colorMode == JourneyPointBackgroundColorModes.Color)
            {
                aContext.WriteColor("BackgroundColor", JourneyManager.GetBackgroundColor(aSettings));
            }

            //BackgroundColorGradientMode
            var colorGradientMode = JourneyManager.GetBackgroundColorGradientMode(aSettings);
            aContext.WriteString("BackgroundColorGradientMode", colorGradientMode.ToString());

            //Duration
            aContext.WriteNumber("Duration", JourneyManager.GetDuration(aSettings));
        }

        private static void WriteJourneySettings(ExportContext aContext, IJourneySettings aSettings)
        {
            // Journey settings are passed as point settings so that both share the same background
            // and duration elements. The journey-only TransitionMode is then appended after them.
            WriteJourneyPointSettings(aContext, aSettings);

            // JourneyTransitionMode (only for journey)
            aContext.WriteString("TransitionMode", JourneyManager.GetTransitionMode(aSettings).ToString());
        }
    }
}
