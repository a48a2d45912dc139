/*
 * Holds the per-property rules for exporting trait overrides: which names each layer skips, the
 * order and export names of properties, how values are read from a trait's meta data, and which
 * trait in a base chain actually overrides something. The lists and name map are fixed once in the
 * static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
namespace Elravo.Reporting.XmlContentExport.Aggregators {
	public static class TraitHelper {
		private static readonly string[] SkipBasicProperties;
		private static readonly string[] SkipOverrideProperties;
		private static readonly string[] SkipValueProperties;
		private static readonly Dictionary<String, String> MappedProperties;
		private static readonly String[] SortedTraitProperties;
		static TraitHelper()
		{
			SkipBasicProperties = new []{"TechnicalName", "LocalizedName", "Unit"};
			SkipOverrideProperties = new []{"NameLId", "GridHeight", "GridWidth", "NameLocalizationMode", "ExportPolicy", 
				"PropertyValidatorTypes", "ValidatorTypes", "MinPrecision", "MaxPrecision", "DisplayAsCombobox", "SortMode",
				"TypeInfo"};
			SkipValueProperties = new []{ "Value" };
			// Sets the export order. A name missing here is never yielded by
			// GetTraitPropertiesIterator.
			SortedTraitProperties = new[] { "LocalizedName", "TechnicalName", "TooltipText", "IsMandatory", "IsLocalized",
 				"PlaceholderValue", "Value", "MinValue", "MaxValue", "Precision", "Unit", "DisplayThousandsSeparator",
 				"DisallowedChars", "MaxLength", "AllowsLinebreaks", "Definition" };
			MappedProperties = new Dictionary<string, string>
			{
				{ "LocalizedName", "DisplayName" },
				{ "Value", "DefaultValue" }
			};
		}


		public static IEnumerable<T> GetTraitPropertiesIterator<T>( IEnumerable<T> aSource, Func<T, string> aPropertyNameGetter )
		{
			// Runs lazily on first enumeration, and a later item with the same name replaces an
			// earlier one. For names Value, Foo and TechnicalName the result is TechnicalName then
			// Value, and Foo is dropped.
			Dictionary<string, T> dict = new Dictionary<string, T>();
			foreach ( var item in aSource )
			{
				dict[aPropertyNameGetter(item)] = item;
			}

			foreach ( string name in TraitHelper.SortedTraitProperties )
			{
				T element;
				if ( dict.TryGetValue( name, out element ) )
				{
					yield return element;
				}
			}
		}

		public static bool SkipTraitProperty( string aPropertyName, TraitOverride.TraitLayers aLayer )
		{
			// TechnicalName, LocalizedName and Unit are skipped only on the Value layer, while the
			// override list is skipped on every layer.
			if (aLayer == TraitOverride.TraitLayers.Value && SkipBasicProperties.Contains(aPropertyName))
			{
				return true;
			}
			return SkipOverrideProperties.Contains( aPropertyName );
		}

		public static int GetSpecialHashCode( this ElravoMultiLanguageText aValue )
		{
			if ( !aValue.HasStrings )
			{
				return 0;
			}

			// XORs each string's hash code in key order, so equal strings cancel. Two languages
			// holding the same text therefore hash to 0, like no text at all.
			return aValue.Strings.OrderBy( aPair => aPair.Key ).Aggregate( 0, ( current, s ) => current ^ s.Value.GetHashCode() );
		}

		internal static bool OverridesValue(this TraitOverrideMetaData aMetaData)
		{
			// Only the presence of the OverrideValue key counts, even when its value is null.
			return aMetaData.MetaData.ContainsKey( TraitOverrideMetaData.MetaDataTypes.OverrideValue );
		}

		private static bool IsAnyPropertyOverriden( this TraitOverride aOverride )
		{
			return aOverride.IsAnyPropertyOverridenEx(false);
		}

		private static bool IsAnyPropertyOverridenEx( this TraitOverride aOverride, bool aExtendedCheck, params string[] aExcludedPropertyNames )
		{
			var values = ( aOverride.MetaDatas
				.Where( aPair => !SkipTraitProperty( aPair.Key, aOverride.TraitLayer ) )
				.Select( aPair => aPair.Value ) ).ToList();
			foreach ( TraitOverrideMetaData metaData in values )
			{
				if ( aExcludedPropertyNames != null && aExcludedPropertyNames.Contains( metaData.PropertyName ) )
				{
					// Excluded names are ignored unless aExtendedCheck compares them with the base
					// trait. IsAnyPropertyOverriden passes no names, so it never reaches this
					// branch.
					if ( !aExtendedCheck )
					{
						continue;
					}
					TraitOverride baseTrait = aOverride.BaseTrait.Model as TraitOverride;
					if ( baseTrait == null )
					{
						continue;
					}
					object baseValue = baseTrait.GetProperty( metaData.PropertyName );
					object value = aOverride.GetProperty( metaData.PropertyName );
					if ( baseValue == null )
					{
						// Returns at once, so a null base value with a null own value ends the
						// scan with false.
						return value != null;
					}
					if ( baseValue.Equals( value ) )
					{
						continue;
					}
					return true;
				}
				if ( metaData.OverridesValue() )
				{
					return true;
				}
			}
			return false;
		}

		public static void AddBasicTraitProperties( TraitOverride aBasicTrait, Dictionary<String, Object> aDict )
		{
			AddBasicTraitProperty( aBasicTrait, aDict, "IsMandatory" );
			// IsMandatory is always added and the origin value's type picks the rest. Boolean and
			// reference slot traits add nothing more.
			TraitValue traitValue = TraitManager.Instance.GetOriginTraitValue( aBasicTrait );
			if ( traitValue is NumberTraitValue)
			{
				AddBasicTraitProperty( aBasicTrait, aDict, "DisplayThousandsSeparator" );
			}
			else if ( traitValue is BooleanTraitValue )
			{
			}
			else if ( traitValue is TextTraitValue )
			{
				AddBasicTraitProperty( aBasicTrait, aDict, "IsLocalized" );
				AddBasicTraitProperty( aBasicTrait, aDict, "AllowsLinebreaks" );
			}
			else if ( traitValue is EnumTraitValue )
			{
				AddBasicTraitProperty( aBasicTrait, aDict, "IsLocalized" );
			}
			else if ( traitValue is ReferenceSlotTraitValue )
			{
			}
		}

		public static void AddBasicTraitProperty( TraitOverride aBasicTrait, Dictionary<String, Object> aDict, String aPropertyName )
		{
			if (!aDict.ContainsKey(aPropertyName)) 
			{
				// An existing key is kept, so an entry added earlier wins over the resolved value.
				aDict.Add(aPropertyName, TraitManager.Instance.GetResolvedMetaData<object>( aBasicTrait, aPropertyName, TraitOverrideMetaData.MetaDataTypes.OverrideValue ));
			}
		}

		public static string MapPropertyName( string aName )
		{
			string mapped;
			if ( !MappedProperties.TryGetValue( aName, out mapped ) )
			{
				return aName;
			}
			return mapped;
		}

		public static Guid GetBaseId( TraitOverride aTrait )
		{
			TraitOverride currentTrait = aTrait;
			// Template layers pass through, while flow overrides and Value layers stop the walk at
			// once. A meta data layer stops it only when a non-skipped entry carries an override
			// value, and a base that is not a TraitOverride ends the walk with Guid.Empty.
			while ( currentTrait != null )
			{
				switch ( currentTrait.TraitLayer )
				{
					case TraitOverride.TraitLayers.Template:
						break;
					case TraitOverride.TraitLayers.OverrideForCurrentFlow:
					case TraitOverride.TraitLayers.OverrideForAllFlows:
					case TraitOverride.TraitLayers.Value:
						return currentTrait.Id;
					case TraitOverride.TraitLayers.OverrideMetaData:
						if ( currentTrait.IsAnyPropertyOverriden() )
						{
							return currentTrait.Id;
						}
						break;
					default:
						throw new InvalidOperationException();
				}
				currentTrait = currentTrait.BaseTrait.Model as TraitOverride;
			}
			return Guid.Empty;
		}

		public static object GetProperty( this TraitOverride aTraitOverride, string aPropertyName )
		{
			// Every other name is read from its meta data's OverrideValue, and null means either
			// no meta data or no override value.
			if ( aPropertyName == "TechnicalName" )
			{
				return aTraitOverride.TechnicalName;
			}
			if ( aPropertyName == "LocalizedName" )
			{
				return aTraitOverride.DisplayNameMultiLanguageText;
			}
			TraitOverrideMetaData metaData;
			if ( !aTraitOverride.MetaDatas.TryGetValue( aPropertyName, out metaData ) )
			{
				return null;
			}
			object value;
			if ( !metaData.MetaData.TryGetValue( TraitOverrideMetaData.MetaDataTypes.OverrideValue, out value ) )
			{
				return null;
			}
			return value;
		}

		public static bool TryGetProperty( this TraitOverride aTraitOverride, string aPropertyName, out object aValue )
		{
			if ( aPropertyName == "TechnicalName" )
			{
				aValue = aTraitOverride.TechnicalName;
				return true;
			}
			if ( aPropertyName == "LocalizedName" )
			{
				aValue = aTraitOverride.DisplayNameMultiLanguageText;
				return true;
			}
			TraitOverrideMetaData metaData;
			if ( !aTraitOverride.MetaDatas.TryGetValue( aPropertyName, out metaData ) )
			{
				aValue = null;
				return false;
			}
			// Unlike GetProperty, a stored null counts as absent, while the two named properties
			// above report true even when null.
			return metaData.MetaData.TryGetValue( TraitOverrideMetaData.MetaDataTypes.OverrideValue, out aValue ) && aValue != null;
		}

		public static bool SkipTemplateProperty( String aPropertyName )
		{
			return SkipOverrideProperties.Contains( aPropertyName );
		}

		public static bool SkipBasicProperty( String aPropertyName )
		{
			return SkipBasicProperties.Contains(aPropertyName) || SkipOverrideProperties.Contains( aPropertyName );
		}

		public static bool SkipValueProperty( String aPropertyName )
		{
			// Drops Value as well as every name in the basic and override lists.
			return SkipBasicProperties.Contains( aPropertyName ) || SkipOverrideProperties.Contains( aPropertyName ) || SkipValueProperties.Contains( aPropertyName );
		}
	}
}
