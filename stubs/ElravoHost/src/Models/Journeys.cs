// Stand-in for the desktop host application (Elravo.Models.Journeys and Elravo.Editor.Journeys):
// journeys, their points and settings, and JourneyManager's setting getters.

using System;
using System.Collections;
using Elravo.ModelFramework;
using Elravo.Models.Journeys;

namespace Elravo.Models.Journeys
{
    public enum JourneyPointTypes
    {
        Node,
        Pin,
        Execution,
        FlowFragmentPin
    }

    public enum JourneyReachedByActionTypes
    {
        Start,
        Continue
    }

    public enum JourneyPointBackgroundImageModes
    {
        Inherit,
        None,
        Image
    }

    public enum JourneyPointBackgroundImagePositioningModes
    {
        Inherit,
        Fit
    }

    public enum JourneyPointBackgroundColorModes
    {
        Inherit,
        None,
        Color
    }

    public enum JourneyPointBackgroundColorGradientModes
    {
        Inherit,
        None
    }

    public enum JourneyTransitionModes
    {
        Cut
    }

    /// <summary>
    /// Presentation settings of a journey point; Inherit modes and a null duration take the
    /// journey's setting.
    /// </summary>
    public interface IJourneyPointSettings
    {
        JourneyPointBackgroundImageModes BackgroundImageMode { get; }

        IModelReference BackgroundImage { get; }

        JourneyPointBackgroundImagePositioningModes BackgroundImagePositioningMode { get; }

        JourneyPointBackgroundColorModes BackgroundColorMode { get; }

        Elravo.ModelFramework.Types.Color BackgroundColor { get; }

        JourneyPointBackgroundColorGradientModes BackgroundColorGradientMode { get; }

        double? Duration { get; }

        /// <summary>
        /// The settings Inherit refers to; null for a journey's own settings.
        /// </summary>
        IJourneyPointSettings InheritedSettings { get; }
    }

    public interface IJourneySettings : IJourneyPointSettings
    {
        JourneyTransitionModes TransitionMode { get; }
    }

    public class JourneyPointSettings : BaseModel, IJourneyPointSettings
    {
        public JourneyPointSettings()
        {
            BackgroundImage = new ModelReference<BaseModel>(Guid.Empty);
        }

        public JourneyPointBackgroundImageModes BackgroundImageMode { get; set; }

        public IModelReference BackgroundImage { get; set; }

        public JourneyPointBackgroundImagePositioningModes BackgroundImagePositioningMode { get; set; }

        public JourneyPointBackgroundColorModes BackgroundColorMode { get; set; }

        public Elravo.ModelFramework.Types.Color BackgroundColor { get; set; }

        public JourneyPointBackgroundColorGradientModes BackgroundColorGradientMode { get; set; }

        public double? Duration { get; set; }

        public IJourneyPointSettings InheritedSettings { get; set; }
    }

    public class JourneySettings : JourneyPointSettings, IJourneySettings
    {
        public JourneyTransitionModes TransitionMode { get; set; }
    }

    public class Journey : DiagramItem
    {
        private readonly ArrayList mJourneyPoints = new ArrayList();

        public Journey()
        {
            JourneySettings = new JourneySettings
                                  {
                                      BackgroundImageMode = JourneyPointBackgroundImageModes.None,
                                      BackgroundImagePositioningMode = JourneyPointBackgroundImagePositioningModes.Fit,
                                      BackgroundColorMode = JourneyPointBackgroundColorModes.None,
                                      BackgroundColorGradientMode = JourneyPointBackgroundColorGradientModes.None,
                                      Duration = 0.0,
                                      Parent = this
                                  };
        }

        public IJourneySettings JourneySettings { get; private set; }

        /// <summary>
        /// JourneyPoint items, in the order the journey passes them.
        /// </summary>
        public ICollection JourneyPoints { get { return mJourneyPoints; } }

        public JourneyPoint AddPoint(JourneyPointTypes aType, JourneyReachedByActionTypes aReachedBy, BaseModel aTarget)
        {
            var lPoint = new JourneyPoint
                             {
                                 JourneyPointType = aType,
                                 ReachedByActionType = aReachedBy,
                                 ModelReference = new ModelReference<BaseModel>(aTarget.Id),
                                 Parent = this
                             };
            lPoint.JourneyPointSettings = new JourneyPointSettings { InheritedSettings = JourneySettings, Duration = null, Parent = lPoint };
            mJourneyPoints.Add(lPoint);
            return lPoint;
        }
    }

    /// <summary>
    /// A step of a journey: a model, or for pin-like types a pin of a model.
    /// </summary>
    public class JourneyPoint : BusinessModel, IDiagramItem
    {
        public JourneyPointTypes JourneyPointType { get; set; }

        public JourneyReachedByActionTypes ReachedByActionType { get; set; }

        public ModelReference<BaseModel> ModelReference { get; set; }

        public string ExternalId { get; set; }

        public long ShortId { get; set; }

        public IJourneyPointSettings JourneyPointSettings { get; set; }
    }
}

namespace Elravo.Editor.Journeys
{
    /// <summary>
    /// The effective presentation settings of journeys and journey points: an Inherit mode or a
    /// missing duration is taken from the inherited settings.
    /// </summary>
    public static class JourneyManager
    {
        public static JourneyPointBackgroundImageModes GetBackgroundImageMode(IJourneyPointSettings aSettings)
        {
            var lSettings = Resolve(aSettings, aS => aS.BackgroundImageMode != JourneyPointBackgroundImageModes.Inherit);
            return lSettings.BackgroundImageMode;
        }

        public static IModelReference GetBackgroundImage(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.BackgroundImageMode != JourneyPointBackgroundImageModes.Inherit).BackgroundImage;
        }

        public static JourneyPointBackgroundImagePositioningModes GetBackgroundImagePositioningMode(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.BackgroundImagePositioningMode != JourneyPointBackgroundImagePositioningModes.Inherit).BackgroundImagePositioningMode;
        }

        public static JourneyPointBackgroundColorModes GetBackgroundColorMode(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.BackgroundColorMode != JourneyPointBackgroundColorModes.Inherit).BackgroundColorMode;
        }

        public static Elravo.ModelFramework.Types.Color GetBackgroundColor(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.BackgroundColorMode != JourneyPointBackgroundColorModes.Inherit).BackgroundColor;
        }

        public static JourneyPointBackgroundColorGradientModes GetBackgroundColorGradientMode(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.BackgroundColorGradientMode != JourneyPointBackgroundColorGradientModes.Inherit).BackgroundColorGradientMode;
        }

        public static double GetDuration(IJourneyPointSettings aSettings)
        {
            return Resolve(aSettings, aS => aS.Duration.HasValue).Duration ?? 0.0;
        }

        public static JourneyTransitionModes GetTransitionMode(IJourneySettings aSettings)
        {
            return aSettings.TransitionMode;
        }

        /// <summary>
        /// The first settings in the inheritance chain that set the value, else the last ones.
        /// </summary>
        private static IJourneyPointSettings Resolve(IJourneyPointSettings aSettings, Func<IJourneyPointSettings, bool> aSetsValue)
        {
            var lSettings = aSettings;
            while (!aSetsValue(lSettings) && lSettings.InheritedSettings != null)
            {
                lSettings = lSettings.InheritedSettings;
            }
            return lSettings;
        }
    }
}
