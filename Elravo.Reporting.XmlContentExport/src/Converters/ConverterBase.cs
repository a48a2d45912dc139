/*
 * Writes one model into an ExportContext as a named section, using settings taken from one
 * ExportClassAttribute bound to the converter. That attribute is either passed to the constructor
 * or read from the subclass's own declarations, and it supplies the target type, the export name
 * and the sort order. ConvertBegin opens a section named ExportName and fills it with the Guid,
 * display name, optional text, colour, technical name, ids, features with their trait properties,
 * attachments, preview image and pins. Convert then checks the model's type, and ConvertEnd closes
 * the section that ConvertBegin opened, so Begin and End calls must pair up. Flags set in the
 * constructor, and changeable by subclasses, choose which parts ConvertBegin writes, and CompareTo
 * orders converters by SortOrder, then by ExportName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using QuataTro.Pipelines;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Utils;

namespace Elravo.Reporting.XmlContentExport.Converters
{
	/// <summary>
	/// Base class for all converters
	/// 
	/// ConverterAttributes are:
	/// ExportClass => will be assigned as ExportClassType
	/// ExportName => assigned as ExportName
	/// </summary>
	public abstract class ConverterBase : IDisposable, IComparable<ConverterBase>
	{
		/// <summary>
		/// Binds this converter to one model type. It is null when no attribute is given or
		/// declared; then IsExportable is false, ExportClassType and ExportName are null, SortOrder
		/// is 0, and Convert skips its type check.
		/// </summary>
		public ExportClassAttribute ExportClassAttribute { get; protected set; }

		/// <summary>
		/// Chains with null, so the binding comes from the ExportClassAttribute declarations found
		/// by reflection.
		/// </summary>
		protected ConverterBase()
			: this(null)
		{
		}

		protected ConverterBase(ExportClassAttribute aBoundAttribute)
		{
			// Defaults: ConvertBegin writes a localized display name, the colour, and
			// ExternalId/ShortId, but no diagram text. Subclasses change these flags in their own
			// constructors.
			LocalizableDisplayName = true;
			ExportDisplayName = true;
			ExportText = false;
			ExportColor = true;
			ExportPins = false;
			ExportAdditionalIds = true;

			ExportClassAttribute = null;

			// set custom ExportClassAttribute
			if (aBoundAttribute != null)
			{
				// An explicit attribute wins and skips the reflection lookup entirely.
				ExportClassAttribute = aBoundAttribute;
				return;
			}

			// alternatively parameterless constructor is used. It is only valid if one single ExportClassAttribute is used.
			var attrs = GetType().GetCustomAttributes(typeof(ExportClassAttribute), true);
			foreach (var attr in attrs)
			{
				var exportClassAttribute = attr as ExportClassAttribute;
				if (exportClassAttribute == null)
					continue;

				// The first match is kept and any further match throws, so the parameterless path
				// binds at most one attribute.
				if (ExportClassAttribute == null)
				{
					ExportClassAttribute = exportClassAttribute;
				}
				else
				{
					throw new Exception(
						"The parameterless constructor is only valid for single-target-object converters");
				}
			}
		}

		public bool IsExportable
		{
			get { return ExportClassAttribute == null ? false : ExportClassAttribute.Exportable; }
		}

		public Type ExportClassType
		{
			get { return ExportClassAttribute == null ? null : ExportClassAttribute.ExportClassType; }
		}

		public string ExportName
		{
			get { return ExportClassAttribute == null ? null : ExportClassAttribute.ExportName; }
		}

		public string ClassName
		{
			get { return  ExportClassAttribute == null ? null : ExportClassAttribute.ExportClassType.Name; }
		}

		public int SortOrder
		{
			get { return ExportClassAttribute == null ? 0 : ExportClassAttribute.SortOrder; }
		}

		public bool LocalizableDisplayName
		{
			get;
			protected set;
		}

		public bool ExportDisplayName
		{
			get;
			protected set;
		}

		public bool ExportText
		{
			get;
			protected set;
		}

		public bool ExportColor
		{
			get;
			protected set;
		}

		public bool ExportPins
		{
			get;
			protected set;
		}

		public bool ExportAdditionalIds
		{
			get;
			protected set;
		}

		public virtual void Clear()
		{
		}

		public virtual void PrepareConvert(BaseModel aModel, ExportContext aContext)
		{
		}

		/// <summary>
		/// Writes the model's "DisplayName" as localized text. ConvertBegin calls it when
		/// ExportDisplayName and LocalizableDisplayName are both true.
		/// </summary>
		protected virtual void WriteLocalizeableDisplayName(BusinessModel aModel, ExportContext aContext)
		{
			aContext.WriteLocalizedText(aModel, "DisplayName");
		}

		/// <summary>
		/// Used by ConvertBegin only when LocalizableDisplayName is false; override it to change
		/// the plain display name.
		/// </summary>
		protected virtual string GetDisplayName(BaseModel aModel)
		{
			return aModel.DisplayName;
		}


		/// <summary>
		/// Converts a model and writes it into ExportContext.
		/// This method need to be overridden to write model properties, because export context is not gernealized enough unfortunately (concerning children and properties)
		/// </summary>
		/// <param name="aModel"></param>
		/// <param name="aContext"></param>
		/// <returns></returns>
		public virtual bool Convert(BaseModel aModel, ExportContext aContext)
		{
			// Needs an exact type match, so an instance of a subclass of ExportClassType throws. A
			// converter with no attribute accepts any model.
			if (ExportClassAttribute != null && ExportClassAttribute.ExportClassType != aModel.GetType())
				throw new ArgumentException(string.Format("Model:{0} ({1}) is not of type: {2} !", aModel.DisplayName, aModel.GetType().ToString(), ExportClassAttribute.ExportClassType.ToString()));

			return true;
		}

		/// <summary>
		/// Start the conversion. This function writes basic information about BaseModel like Id, LoclalizedName
		/// </summary>
		/// <param name="aModel"></param>
		/// <param name="aContext"></param>
		/// <returns></returns>
		public virtual bool ConvertBegin(BaseModel aModel, ExportContext aContext)
		{
			// Returns false without writing anything when either argument is null.
			if (aModel == null || aContext == null)
				return false;

			// start conversion
			aContext.Begin(ExportName);
			// Everything written from here on lands inside the section just opened, until
			// ConvertEnd calls End.
			aContext.AddGuidProperty("Guid", aModel.Id);
			if (ExportDisplayName)
			{
				if (LocalizableDisplayName)
				{
					// The model is handed on as a BusinessModel for the localized display name
					// writer.
					var businessModel = aModel as BusinessModel;
					WriteLocalizeableDisplayName(businessModel, aContext);
				}
				else
					aContext.WriteString("DisplayName", GetDisplayName(aModel));
			}

			// Text is written only for DiagramItem models and only when ExportText is set, as
			// DialogConverter does.
			if (ExportText && (aModel as DiagramItem) != null)
				aContext.WriteLocalizedText(aModel as BusinessModel, DiagramItem.TextProperty);
			if (ExportColor && (aModel as IColorizable) != null)
				aContext.WriteColor("Color", (aModel as IColorizable).BackgroundColor);

			BusinessModel business = aModel as BusinessModel;
			// TechnicalName is omitted for models without one.
			if (business != null && business.HasTechnicalName())
				aContext.WriteString("TechnicalName", business.GetTechnicalName());
			

			// FeatureBlueprintConverter clears ExportAdditionalIds and writes these two values
			// itself in Convert.
			if (aModel is IDiagramItem && ExportAdditionalIds)
			{
				aContext.WriteString("ExternalId", ((IDiagramItem)aModel).ExternalId);
				aContext.WriteString("ShortId", ModelHelper.GetFormattedShortId((IDiagramItem)aModel));
			}

			// write model properties
			var features = aModel as ICustomizableModel;
			// If the storage or its template model is missing, WriteFeatures still writes a
			// Features block with Count 0.
			if (features != null)
				WriteFeatures(aContext, features.FeatureStorage);
		    var holder = aModel as IAttachmentsHolder;
            // Attachments become a "References" collection. Each item is cast to ModelDependency
            // for both the write delegate and the check delegate.
            if (holder != null)
                aContext.WriteCollection(holder.Attachments, "References", (aCtx, aX) => aContext.WriteModelDependency(aCtx, aX as ModelDependency), aX => aContext.CheckModelDependency(aX as ModelDependency));
            if(aModel is IPreviewImageContainer)
                aContext.WritePreviewImage(aModel as IPreviewImageContainer);

			// write pins
			if (aModel is ConnectableModel)
				WritePins(aContext, aModel as ConnectableModel);

			return true;
		}

		public virtual bool ConvertEnd(BaseModel aModel, ExportContext aContext)
		{
			if (aModel == null || aContext == null)
				return false;

			return aContext.End();
		}

		public virtual void Dispose()
		{
			
		}

		/// <summary>
		/// Validates the trait's "Value" through TraitManager. On violations it adds a single error
		/// to the context naming the trait, the model three Parent levels up, and the violated
		/// properties; the export itself is unchanged and processing continues.
		/// </summary>
		private void ValidateTrait(ExportContext aContext, TraitOverride aTrait)
		{
			List<TraitValidationResult> violations = TraitManager.Instance.ValidateTrait(aTrait, "Value", false);
			if (violations.Count <= 0)
				return;

			HierarchicalModel model = aTrait.Parent.Parent.Parent;

			string traitName = ConvertHelper.GetFullQualifiedTechnicalName(aTrait);
			var builder = new StringBuilder();
			foreach (TraitValidationResult violation in violations)
				builder.AppendFormat("{0}, ", violation.ViolatedPropertyName);
			// Drops the trailing ", ", so violations A and B give "A, B". Count > 0 guarantees
			// there is text to trim.
			string propertyList = builder.ToString(0, builder.Length - 2);

			aContext.AddError("Validation of {0} in object {1} failed due to not adhering to following constraints: {2}", traitName, model.Id, propertyList);
		}

		private void WriteFeatures(ExportContext aContext, FeatureStorage aFeatureStorage)
		{
			// A missing storage or template model still yields a Features block with Count 0, but
			// no template reference properties.
			if(aFeatureStorage == null || aFeatureStorage.OriginTemplate.Model == null)
			{
				aContext.Begin("Features");
				aContext.AddProperty("Count", 0);
				aContext.End();
				return;
			}

			// The template reference goes onto the model's own section, before the Features block
			// opens.
			Guid featureGuid = aFeatureStorage.OriginTemplate.Guid;
			aContext.AddGuidRefProperty("ObjectTemplateReference", featureGuid);
			aContext.AddProperty("ObjectTemplateReferenceName", aFeatureStorage.OriginTemplate.Model.TechnicalName);

			aContext.Begin("Features");
			aContext.AddProperty("Count", aFeatureStorage.Features.Count);

			foreach (FeatureOverride feature in aFeatureStorage.Features)
			{
				WriteFeature(aContext, feature);
			}

			aContext.End();
		}

		private void WriteFeature(ExportContext aContext, FeatureOverride aFeature)
		{
			aContext.Begin("Feature");
			aContext.AddProperty("Name", aFeature.GetCmtTechnicalName());

			// the dependency to feature define is exported as reference to a static ID and just the feature's name. No ModelDependency needed here!
			Guid featureDefGuid = Elravo.Reporting.XmlContentExport.Aggregators.FeatureAggregator.Instance.GetExportId(aFeature);
			// The definition id comes from FeatureAggregator, so this feature points to the shared
			// definition instead of embedding it.
			aContext.AddGuidRefProperty("GuidRef", featureDefGuid);

				aContext.Begin("Properties");
				// Counts only exportable traits, matching the loop's filter: 5 traits with 2 not
				// exportable give Count 3 and three properties.
				aContext.AddProperty("Count", aFeature.Traits.Count(aTrait => aTrait.IsExportable()) );

			foreach (TraitOverride trait in aFeature.Traits)
			{
				if (!trait.IsExportable())
					continue;

				WriteProperty(aContext, trait);
			}
			// The first End closes Properties and the second closes Feature.
			aContext.End();

			aContext.End();
		}

 

		/// <summary>
		/// Resolves the trait's default "Value", notes whether user metadata exists, validates,
		/// then writes by runtime type. Values of any other type add nothing beyond possible
		/// validation errors.
		/// </summary>
		private void WriteProperty(ExportContext aContext, TraitOverride aTrait)
		{
			object value = TraitManager.Instance.GetResolvedMetaData<object>(aTrait, "Value", TraitOverrideMetaData.MetaDataTypes.DefaultValue);
			object userValue = null;
			bool hasUserProperty = TraitManager.Instance.TryToGetResolvedUserMetaData(aTrait, "Value", TraitOverrideMetaData.MetaDataTypes.DefaultValue, ref userValue);

			ValidateTrait(aContext, aTrait);

			if(value is bool)
				aContext.WriteBoolean(aTrait.GetCmtTechnicalName(), hasUserProperty ? value as bool? : null, true);
			if(value is double)
				aContext.WriteNumber(aTrait.GetCmtTechnicalName(), hasUserProperty ? value : null);
			if (value is int)
			{
				// For enum traits, the int is treated as an index and handed to WriteEnumValue,
				// whatever hasUserProperty is.
				if (aTrait.IsEnumeration())
					WriteEnumValue(aContext, aTrait, (int)value);
				else
					aContext.WriteNumber(aTrait.GetCmtTechnicalName(), hasUserProperty ? (int)value : (int?) null);
			}

			if (value is ElravoMultiLanguageText)
			{
				bool localize = aTrait.IsLocalizable();
				aContext.WriteLocalizedText(value as ElravoMultiLanguageText, aTrait.GetCmtTechnicalName(), localize);
			}

			if (value is ModelDependency)
				aContext.WriteNamedModelDependency(value as ModelDependency, aTrait.GetCmtTechnicalName());

			if(value is ReferenceStripTraitValueModelDependencyCollection)
				aContext.WriteReferenceStripTraitValueModelDependencyCollection(aTrait.GetCmtTechnicalName(), value as ReferenceStripTraitValueModelDependencyCollection);
		}


		private void WriteEnumValue(ExportContext aContext, TraitOverride aTrait, int aIndex)
		{
			// Writes an Enum section with the trait name. A value is set only when the index is
			// not -1 and TraitManager returns an entry; the entry is looked up from the trait, and
			// the index only gates that lookup.
			aContext.Begin("Enum");
			// Write EnumName
			aContext.AddProperty("Name", aTrait.GetCmtTechnicalName());

			// Write Enum numerical value
			if (aIndex != -1)
			{
				EnumTraitValueEntry entry = TraitManager.Instance.GetEnumValueEntry(aTrait);

				if (entry != null)
					aContext.SetValue(entry.Value);//is string and will be written into enum node
			}

			aContext.End();
		}

		/// <summary>
		/// Write pins to the export stream
		/// </summary>
		private void WritePins(ExportContext aContext, ConnectableModel aModel)
		{
			// Null pin lists count as zero here and are skipped below.
			int pinCount = (aModel.InputPins == null ? 0 : aModel.InputPins.Count) + (aModel.OutputPins == null ? 0 : aModel.OutputPins.Count);
			// Models with no pins get no Pins section at all.
			if (pinCount == 0)
				return;

			aContext.Begin("Pins");
			aContext.SetKey("Count");
			// Count is inputs plus outputs, e.g. 2 inputs and 3 outputs give 5. Inputs are then
			// written before outputs.
			aContext.SetValue(pinCount);

			foreach (Pin pin in aModel.InputPins ?? Enumerable.Empty<Pin>())
			{
				WritePin(aContext, pin, "Input");
			}

			foreach (Pin pin in aModel.OutputPins ?? Enumerable.Empty<Pin>())
			{
				WritePin(aContext, pin, "Output");
			}

			aContext.End();


		}

		private void WritePin(ExportContext aContext, Pin aPin, string aSemantic)
		{
			aContext.Begin("Pin");
			// Semantic records the list the pin came from, and the pin's display name becomes
			// Expression.
			aContext.AddGuidProperty("Guid", aPin.Id);
			aContext.AddProperty("Index", aPin.PinIndex);
			aContext.AddProperty("Semantic", aSemantic);

			aContext.WriteString("Expression", aPin.DisplayName);
			aContext.End();
		}

		public int CompareTo(ConverterBase other)
		{
			// Sorts a null after any converter.
			if(other == null)
				return -1;

			if (ReferenceEquals(this, other))
				return 0;

			// Lower SortOrder comes first, e.g. 1 before 2. Ties fall back to string.CompareTo on
			// ExportName, which is culture-sensitive.
			int result = SortOrder.CompareTo(other.SortOrder);
			if (result == 0)
				result = ExportName.CompareTo(other.ExportName);

			return result;
		}
	}
}
