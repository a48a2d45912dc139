/*
 * Maps each exported model type to one converter instance. The converters are found by reflection
 * over ConverterBase subclasses and keyed by the type named in each ExportClassAttribute. Create
 * must run before GetConverter can return anything, and Instance gives a shared registry created
 * on first access. Clear forwards to every registered converter but removes no entries.
 * ExporterTypeInstances hands out a sorted copy of the converters.
 */
using System;
using System.Collections.Generic;
using Elravo.Reporting.XmlContentExport.Converters;
using Elravo.Utils.Manifests;
using Elravo.Utils.StaticUtils;

namespace Elravo.Reporting.XmlContentExport
{
    public class ConverterRegistration
    {
        private readonly Dictionary<Type, ConverterBase> mConverters;
        /// <summary>
        /// Shared registry, created the first time Instance is read.
        /// </summary>
        private static ConverterRegistration mInstance;

        public ConverterRegistration()
        {
            mConverters = new Dictionary<Type, ConverterBase>();
        }

        public List<ConverterBase> ExporterTypeInstances
        {
            get
            {
                var lValues = new List<ConverterBase> (mConverters.Values);
                // Sorting a copy orders converters by ConverterBase's own comparison without
                // touching the dictionary.
                lValues.Sort();
                return lValues;
            }
        }

        public static ConverterRegistration Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ConverterRegistration();
                }
                return mInstance;
            }
        }

        public void Clear()
        {
            foreach (var pair in mConverters)
            {
                // Registrations remain; only each converter's own state is reset.
                pair.Value.Clear();
            }
        }

        public ConverterBase GetConverter (Type aModelType)
        {
            if (aModelType != null)
            {
                ConverterBase tempConverter = null;
                // Only an exact type match is found, and an unregistered type yields null.
                mConverters.TryGetValue(aModelType, out tempConverter);
                return tempConverter;
            }
            return null;
        }

        public void Create()
        {
            var lConverterTypes = ReflectUtils.FindTypesDerivedFromClass<ConverterBase>();
            var lCtorParamTypes = new Type[]{typeof(ExportClassAttribute)};

            foreach (var lExporterType in lConverterTypes)
            {
                // Abstract types and interfaces cannot be instantiated, so only concrete
                // converters are registered.
                if (!lExporterType.IsAbstract && !lExporterType.IsInterface)
                {
                    // get all ExportClass attributes
                    var lAttributes = lExporterType.GetCustomAttributes(typeof(ExportClassAttribute), true);

                    // create specific exporter objects for all of them
                    foreach (Attribute lAttribute in lAttributes)
                    {
                        var lExportClassAttribute = lAttribute as ExportClassAttribute;
                        if (lExportClassAttribute != null)
                        {
                            try
                            {
                                ConverterBase lExporter;
                                // A type with several ExportClass attributes gets one instance per
                                // attribute, each built with that attribute as its constructor
                                // argument. TraitConverter, for example, yields nine instances. A
                                // type with a single attribute is built with its parameterless
                                // constructor.
                                if (lAttributes.Length > 1)
                                {
                                    lExporter = ReflectUtils.FastCreateObject(lExporterType, lCtorParamTypes, lExportClassAttribute) as ConverterBase;
                                }
                                else
                                {
                                    lExporter = ReflectUtils.FastCreateObject(lExporterType) as ConverterBase;
                                }
                                // A later attribute naming the same exported type replaces the
                                // earlier converter.
                                mConverters[lExportClassAttribute.ExportClassType] = lExporter;
                            }
                            catch (Exception)
                            {
                                // A converter that fails to construct is only traced, so its
                                // exported type simply has no converter.
                                ApplicationManifest.GetLogger().Trace("Failed to create specific converter: {0}, Type: {1}", lExporterType.ToString(), lExportClassAttribute.ExportClassType.ToString());
                            }
                        }
                    }
                }
            }
        }
    }
}
