/*
 * Wraps one trait in the layered trait model for export, recording its layer, its parent, the id
 * it is exported under, and a flat dictionary of the property values set on that layer. Building a
 * proxy can mark it and its ancestors as used: SetUsed registers each parent override with
 * TraitAggregator.Instance and recurses upward, so the parent chain is populated as a side effect
 * of construction. The export decisions (ShouldExport, HasOverrides, FullExport) are derived from
 * the layer, the used flag and the copied properties. ResolveProperties merges one proxy's
 * properties with those of its exported ancestors into a single dictionary, where the nearer layer
 * wins.
 */
using System;
using System.Collections.Generic;
using Elravo.ModelFramework;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    public class TraitProxy
    {
        public TraitBase Trait { get; private set; }
        public TraitOverride.TraitLayers Layer { get; private set; }
        public Guid Id { get { return Trait.Id; } }

        public Guid ParentId { get; private set; }

        public Guid BaseId { get; internal set; }

        /// <summary>
        /// The proxy counts itself as used only when it has no separate base or is its own base.
        /// Regardless of that, the used mark is propagated to every parent that resolves to a
        /// TraitOverride. For example, a trait whose BaseId points to another trait stays unused
        /// itself, but its parent chain is still visited.
        /// </summary>
        internal void SetUsed()
        {
            // found the exportome based on the id of trait
            if (BaseId == Guid.Empty || BaseId == Id)
            {
                IsUsed = true;
            }

            // also set used for parents
            if (ParentId != Guid.Empty)
            {
                // The as-cast yields null for a missing model or a parent that is not an override,
                // and either case stops the upward propagation.
                var parent = ModelRepository.Instance.GetModel<TraitBase>(ParentId) as TraitOverride;
                if (parent != null)
                {
                    // inefficient:
                    TraitAggregator.Instance.Add(parent);
                    var parentProxy = TraitAggregator.Instance.GetAt(parent.Id);
                    parentProxy.SetUsed();
                }
            }
        }

        public bool IsUsed { get; private set; }

        public Guid ExportId { get { return BaseId; } }

        /// <summary>
        /// Works the same way as the feature version: it returns the ExportId of the nearest
        /// ancestor whose ShouldExport is true, or Guid.Empty when there is no parent or no such
        /// ancestor.
        /// </summary>
        public Guid ExportParentId
        {
            get
            {
                if (ParentId == Guid.Empty)
                {
                    return Guid.Empty;
                }

                for (var proxy = TraitAggregator.Instance.GetAt(ParentId); proxy != null; proxy = TraitAggregator.Instance.GetAt(proxy.ParentId))
                {
                    if (proxy.ShouldExport)
                    {
                        return proxy.ExportId;
                    }
                }
                return System.Guid.Empty;
            }
        }

        public Dictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Manage, Project and Export layers always count as overriding, and Value never does. For
        /// other layers (such as Basic or Template), the answer depends on whether CopyProperties
        /// stored anything. A TraitValue proxy, for example, has an empty dictionary and therefore
        /// returns false.
        /// </summary>
        public bool HasOverrides
        {
            get
            {
                switch (Layer)
                {
                    case TraitOverride.TraitLayers.Manage:
                    case TraitOverride.TraitLayers.Project:
                    case TraitOverride.TraitLayers.Export:
                        return true;
                    case TraitOverride.TraitLayers.Value:
                        return false;
                    default:
                        return Properties.Count > 0;
                }
            }
        }

        /// <summary>
        /// Is this trait something we want to export?
        /// </summary>
        public bool ShouldExport
        {
            get
            {
                // do not export traits that are neither exportable nor used
                if (!IsUsed)
                {
                    var trait = Trait as TraitOverride;
                    if (trait != null && !Trait.IsExportable())
                        return false;
                }

                switch (Layer)
                {
                    case TraitOverride.TraitLayers.Manage:
                        return IsUsed;
                    case TraitOverride.TraitLayers.Project:
                    case TraitOverride.TraitLayers.Export:
                        return true;
                    case TraitOverride.TraitLayers.Value:
                        return false;
                    default:
                        // Layers not listed above export only if they hold their own values and
                        // are their own export target.
                        return HasOverrides && ExportId == Id;
                }
            }
        }

        public bool HasSubstitute { get { return ExportId != Guid.Empty && ExportId != this.Id; } }

        /// <summary>
        /// Unlike the feature version, this is true for any exporting ancestor, not only the direct
        /// parent.
        /// </summary>
        public bool HasExportParent { get { return ExportParentId != Guid.Empty; } }

        public bool HasParentSubstitute { get { return ExportParentId != Guid.Empty && ExportParentId != ParentId; } }

        /// <summary>
        /// Does the shape have its complete data as its own?
        /// </summary>
        public bool FullExport { get { return this.HasOverrides && !HasExportParent; } }

        // INIT

        private void InitGeneric(TraitBase aTrait)
        {
            Trait = aTrait;
            Properties = new Dictionary<string, object>();

            // A plain value trait is a root with no parent, no base and no copied properties.
            if (aTrait is TraitValue)
            {
                Layer = TraitOverride.TraitLayers.Basic;
                ParentId = Guid.Empty;
                BaseId = Guid.Empty;
            }
            else if (aTrait is TraitTemplate)
            {
                var template = aTrait as TraitTemplate;
                Layer = template.TraitLayer;
                ParentId = template.BaseTrait.Guid;
                BaseId = TraitHelper.GetBaseId(template);

                // SetUsed runs before the properties are copied, so parent proxies are added to
                // the aggregator while this proxy is still being built.
                SetUsed();
                CopyProperties(template, TraitHelper.SkipTemplateProperty);
            }
            else if (aTrait is TraitOverride)
            {
                var trait = aTrait as TraitOverride;
                Layer = trait.TraitLayer;
                ParentId = trait.BaseTrait.Guid;
                BaseId = TraitHelper.GetBaseId(trait);

                if (aTrait.IsExportable())
                    SetUsed();

                // Each layer selects its own skip filter. Manage drops basic properties, Value
                // drops value properties, and the other layers drop template properties.
                if (Layer == TraitOverride.TraitLayers.Manage)
                {
                    CopyProperties(trait, TraitHelper.SkipBasicProperty);
                }
                if (Layer == TraitOverride.TraitLayers.Project)
                {
                    CopyProperties(trait, TraitHelper.SkipTemplateProperty);
                }
                if (Layer == TraitOverride.TraitLayers.Export)
                {
                    CopyProperties(trait, TraitHelper.SkipTemplateProperty);
                }
                if (Layer == TraitOverride.TraitLayers.Template)
                {
                    CopyProperties(trait, TraitHelper.SkipTemplateProperty);
                }
                if (Layer == TraitOverride.TraitLayers.Value)
                {
                    CopyProperties(trait, TraitHelper.SkipValueProperty);
                }
            }
        }


        internal TraitProxy(TraitBase aTrait)
        {
            InitGeneric(aTrait);
        }

        /// <summary>
        /// Copies only the metadata entries that carry a Value entry and pass the skip filter.
        /// Properties.Add throws if a key is already present.
        /// </summary>
        private void CopyProperties(TraitOverride aOverride, Func<string, bool> aSkipProperty)
        {
            foreach (var kvp in aOverride.MetaDatas)
            {
                if (aSkipProperty(kvp.Key))
                    continue;

                object value;
                if (kvp.Value.MetaData.TryGetValue(TraitOverrideMetaData.MetaDataTypes.Value, out value))
                {
                    Properties.Add(kvp.Key, value);
                }
            }

            // Manage layers receive the basic trait properties from TraitHelper. Project and
            // Export layers get TechnicalName and LocalizedName only when no copied value already
            // uses those keys, so copied metadata takes precedence.
            switch (aOverride.TraitLayer)
            {
                case TraitOverride.TraitLayers.Manage:
                    {
                        TraitHelper.AddBasicTraitProperties(aOverride, Properties);
                        break;
                    }
                case TraitOverride.TraitLayers.Project:
                case TraitOverride.TraitLayers.Export:
                    if (!Properties.ContainsKey("TechnicalName"))
                        Properties.Add("TechnicalName", aOverride.TechnicalName);
                    if (!Properties.ContainsKey("LocalizedName"))
                        Properties.Add("LocalizedName", aOverride.DisplayNameMultiLanguageText);
                    break;
            }
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value, because
        /// TryGetValue leaves the out value as null on a miss.
        /// </summary>
        public object GetProperty(string aPropertyName)
        {
            object fallback;
            TryGetProperty(aPropertyName, out fallback);
            return fallback;
        }

        public bool TryGetProperty(string aPropertyName, out object aValue)
        {
            // A key that is present but holds null counts as absent here.
            return Properties.TryGetValue(aPropertyName, out aValue) && aValue != null;
        }

        /// <summary>
        /// Resolves all properties of the passed in proxy by going up the chain of parents until either the project or export layer is reached.
        /// Any properties that get overwritten by deeper layers are erased, so the returned dictionary only contains the must-have properties.
        /// </summary>
        public static Dictionary<string, object> ResolveProperties(TraitProxy proxy)
        {
            // Project and Manage stop the walk at their own layer. Every other starting layer uses
            // Export as the lower bound, and the comparison relies on the numeric order of the
            // TraitLayers values.
            var layer = (proxy.Layer == TraitOverride.TraitLayers.Project || proxy.Layer == TraitOverride.TraitLayers.Manage) ? proxy.Layer : TraitOverride.TraitLayers.Export;

            var dcts = new Stack<Dictionary<string, object>>();
            // Follows export parents, not direct parents, so ancestors that do not export are
            // skipped. The stack ends with the outermost ancestor on top.
            for (var curr = proxy; curr != null && curr.Layer >= layer; curr = TraitAggregator.Instance.GetAt(curr.ExportParentId))
            {
                dcts.Push(curr.Properties);
            }

            var resolved = new Dictionary<string, object>();
            // Popping applies the farthest ancestor first, so nearer layers overwrite its values.
            // For example, an ancestor {A:0, B:2} under a proxy {A:1} resolves to {A:1, B:2}.
            while (dcts.Count > 0)
            {
                var dct = dcts.Pop();
                foreach (var kvp in dct)
                {
                    if (resolved.ContainsKey(kvp.Key))
                    {
                        resolved[kvp.Key] = kvp.Value;
                    }
                    else
                    {
                        resolved.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            return resolved;
        }
    }
}
