using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elravo.Models;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.General.ModelCustomization.Tools;
using Elravo.ModelFramework;
using Elravo.Utils.Aspects;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    /// <summary>
    /// TraitAggregator instances collect all traits as they are processed by the XML export.
    ///
    /// They
    /// perform two roles: To help collapse the traits down to the proper unified object
    /// (where missing default traits get promoted to mandatory, etc.) and as export
    /// context.
    /// </summary>
    /// <remarks>
    /// Code analysis goes insane because it does not have enough annotation - everything
    /// is proved to be safe. I hate static analysis ...
    /// </remarks>
    public class TraitAggregator : Aggregator<TraitOverride>
    {
        /// <summary>
        /// The instance is created lazily on first access without locking, so it is meant for
        /// single-threaded use.
        /// </summary>
        private static TraitAggregator sInstance;

        private readonly Dictionary<Guid, TraitProxy> mTraits = new Dictionary<Guid, TraitProxy>();

        public static TraitAggregator Instance
        {
            [DebuggerStepThrough]
            get { return sInstance ?? (sInstance = new TraitAggregator()); }
        }
        #region Methodes

        /// <summary>
        /// Add a trait to the pool, if it is not already present. Works for arbitrary TraitBase objects, but
        /// actually only adds Override instances (used for context type registration)
        /// </summary>
        /// <param name="aTrait">The trait to add</param>
        public override void Add(TraitOverride aTrait)
        {
            if (aTrait == null || Contains(aTrait))
            {
                return;
            }

            // we have to add the base but we shouldn't do the other stuff as they are no overrides.
            TraitOverride lTraitOverride = aTrait.BaseTrait.Model as TraitOverride;
            // The base trait is added first and recursively, so it is always registered before the
            // override that depends on it. A base that is not an override comes through as null
            // and ends the recursion.
            Add(lTraitOverride);

            TraitProxy lProxy = new TraitProxy(aTrait);
            mTraits.Add(aTrait.Id, lProxy);
        }

        /// <summary>
        /// Checks if a trait is in the aggregator.
        /// </summary>
        /// <param name="aValue">The trait to check for</param>
        /// <returns>True if the trait is already known by this export.</returns>
        public override bool Contains(TraitOverride aValue)
        {
            // This throws on a null argument. Add only reaches it after checking for null.
            return mTraits.ContainsKey(aValue.Id);
        }

        /// <summary>
        /// Wrapper function to prepare data for export.  Does nothing if the trait is not an override.
        /// </summary>
        /// <param name="aTraitBase">Trait to prepare as either Trait or TraitValue</param>
        public void Prepare(TraitBase aTraitBase)
        {
            if (aTraitBase is TraitOverride)
            {
                Add(aTraitBase as TraitOverride);
            }
        }

        /// <summary>
        /// Attempt to get a TraitProxy at a given id
        /// </summary>
        /// <param name="aId">Id to search</param>
        /// <returns>TraitProxy found, or null</returns>
        /// <remarks>
        /// Analysis wants me to have an annotation here, which does not work - code is proved to
        /// behave correctly by analysis.
        /// 
        /// mTraits.TryGetValue(aId, out lProxy)
        /// |-#PRECONDITION [ mTraits != null [line 212, file NativeCodeDeclarations.cs]] Succeeded
        /// |-#PRECONDITION [ Precondition.Opt.Invariant([line 190, file TraitAggregator.cs]: 
        ///                   context_mTraits.AsObjectValue() != null 
        ///                    PRECO...] Succeeded
        /// </remarks>
        public TraitProxy GetAt(Guid aId)
        {
            TraitProxy lProxy = null;
            if (!mTraits.TryGetValue(aId, out lProxy))
            {
                return null;
            }

            return lProxy;
        }

        /// <summary>
        /// Clears the aggregator.
        /// </summary>
        public void Reset()
        {
            mTraits.Clear();
        }

        internal Guid ResolveId(Guid aId)
        {
            Guid lSearchId = aId;

            // Guid.Empty means "no export target" both here and in the result.
            while (lSearchId != Guid.Empty)
            {
                TraitProxy lProxy;
                if (!mTraits.TryGetValue(lSearchId, out lProxy))
                {
                    /*
                     * Check for instance value traits, which have only one layer - the instance override. They
                     * may point to base traits via their reference property, which happens for basic traits
                     */
                    return lSearchId;
                }

                if (lProxy.ShouldExport)
                {
                    return lProxy.ExportId;
                }

                if (lProxy.HasSubstitute)
                {
                    // try substitute as path forward with reacquired parent
                    lSearchId = lProxy.ExportId;
                    continue;
                }

                if (lProxy.HasExportParent == false)
                {
                    lSearchId = Guid.Empty;
                    break;
                }
                // The loop climbs export parents until a trait that should be exported is found.
                // If a chain has no such trait and no parent, the result is Guid.Empty.
                lSearchId = lProxy.ExportParentId;
            }

            return lSearchId;
        }

        /// <summary>
        /// Acquires the export guid for a given trait
        /// </summary>
        /// <param name="aTrait">The trait to check</param>
        /// <returns>Export guid or Guid.Empty</returns>
        public Guid GetExportId(TraitBase aTrait)
        {
            TraitOverride lOverride = aTrait as TraitOverride;
            if (lOverride != null)
            {
                switch (lOverride.TraitLayer)
                {
                    case TraitOverride.TraitLayers.Instance:
                        return aTrait.Id;

                    case TraitOverride.TraitLayers.Type:
                    case TraitOverride.TraitLayers.Subtype:
                    case TraitOverride.TraitLayers.Basic:
                        return ResolveId(aTrait.Id);

                    case TraitOverride.TraitLayers.Unknown:
                        // Traits with an unknown layer are resolved through their base trait, not
                        // their own id.
                        return ResolveId(lOverride.BaseTrait.Guid);

                    default:
                        // A layer value outside the enumeration throws instead of returning an id.
                        throw new InvalidOperationException();
                }
            }

            TraitValue lValue = aTrait as TraitValue;
            if (lValue != null)
            {
                return aTrait.Id;
            }

            // instance value not yet recognized?
            return Guid.Empty;
        }

        /// <summary>
        /// Acquires the parent property export guid for a given trait
        /// </summary>
        /// <param name="aTrait">The trait to check</param>
        /// <returns>Export guid or Guid.Empty</returns>
        public Guid GetExportParentId(TraitBase aTrait)
        {
            // this will never see trait values - they have no need to deal with overrides - but in order
            // to keep the method reusable everywhere, we define TraitValues as their own export 
            Guid lResult = Guid.Empty;

            TraitOverride lTrait = aTrait as TraitOverride;
            if (lTrait != null)
            {
                switch (lTrait.TraitLayer)
                {
                    case TraitOverride.TraitLayers.Instance:
                        break;

                    case TraitOverride.TraitLayers.Type:
                    case TraitOverride.TraitLayers.Subtype:
                    case TraitOverride.TraitLayers.Basic:
                    case TraitOverride.TraitLayers.Unknown:
                        // The indexer throws KeyNotFoundException for a trait that was never added
                        // through Add or Prepare.
                        lResult = ResolveId(mTraits[aTrait.Id].ExportParentId);
                        break;

                    default:
                        throw new InvalidOperationException();
                }
            }

            // A trait that resolves to itself is reported as having no parent.
            if (lResult == aTrait.Id)
            {
                return Guid.Empty;
            }    

            return lResult;
        }

        /// <summary>
        /// Checks if a trait is supposed to be exported
        /// </summary>
        /// <param name="aTrait">Trait to test</param>
        /// <returns>True if the trait should be exported</returns>
        public bool ShouldExport(TraitBase aTrait)
        {
            TraitOverride lTrait = aTrait as TraitOverride;
            if (lTrait != null)
            {
                switch (lTrait.TraitLayer)
                {
                    case TraitOverride.TraitLayers.Instance:
                    case TraitOverride.TraitLayers.Type:
                    case TraitOverride.TraitLayers.Subtype:
                    case TraitOverride.TraitLayers.Basic:
                        // Here, too, the trait must already be registered. Traits with an unknown
                        // layer are never exported.
                        return mTraits[aTrait.Id].ShouldExport;

                    default:
                        return false;
                }
            }

            if (aTrait is TraitValue)
            {
                // Trait values are always exported, since they have no override chain.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a trait is supposed to be fully exported
        /// </summary>
        /// <param name="aTrait">Trait to test</param>
        /// <returns>True if the trait should be exported</returns>
        public bool FullExport(TraitBase aTrait)
        {
            TraitOverride lTrait = aTrait as TraitOverride;
            if (lTrait != null)
            {
                switch (lTrait.TraitLayer)
                {
                    case TraitOverride.TraitLayers.Instance:
                        // Instance overrides always export fully, without looking anything up.
                        return true;

                    case TraitOverride.TraitLayers.Type:
                    case TraitOverride.TraitLayers.Subtype:
                    case TraitOverride.TraitLayers.Basic:
                        return mTraits[aTrait.Id].FullExport;

                    default:
                        return false;
                }
            }

            if (aTrait is TraitValue)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
