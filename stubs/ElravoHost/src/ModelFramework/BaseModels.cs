// Stand-in for the desktop host application (Elravo.ModelFramework): the model base classes the
// XML export plug-in walks and reads. Models are plain property bags; every model registers
// itself in ModelRepository when it is created, under the Id it gets then.

using System;
using System.Collections;
using System.Collections.Generic;
using QuataTro.StaticUtils;

namespace Elravo.ModelFramework
{
    /// <summary>
    /// Root of all host models.
    /// </summary>
    public class BaseModel
    {
        #region Construction

        public BaseModel()
        {
            Id = Guid.NewGuid();
            ModelRepository.Instance.Add(this);
        }

        #endregion

        #region Properties

        public Guid Id { get; private set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Set by HierarchicalModel.AddChild or by the owner that holds the model.
        /// </summary>
        public HierarchicalModel Parent { get; set; }

        #endregion
    }

    /// <summary>
    /// A model with child models; the traversal descends along Children.
    /// </summary>
    public class HierarchicalModel : BaseModel
    {
        private readonly List<BaseModel> mChildren = new List<BaseModel>();

        public IList<BaseModel> Children { get { return mChildren; } }

        public T AddChild<T>(T aChild) where T : BaseModel
        {
            aChild.Parent = this;
            mChildren.Add(aChild);
            return aChild;
        }
    }

    /// <summary>
    /// A model the user works with: it may carry a technical name and attached models.
    /// </summary>
    public class BusinessModel : HierarchicalModel
    {
        private readonly AttachedModelDictionary mAttachedModels = new AttachedModelDictionary();

        public string TechnicalName { get; set; }

        public AttachedModelDictionary AttachedModels { get { return mAttachedModels; } }

        public virtual bool HasTechnicalName()
        {
            return !string.IsNullOrEmpty(TechnicalName);
        }

        public string GetTechnicalName()
        {
            return TechnicalName;
        }
    }

    /// <summary>
    /// Data attached to a business model under the TypeInfo of the attached model's type.
    /// </summary>
    public class AttachedModel : BaseModel
    {
    }

    /// <summary>
    /// Attached models by type; the indexer gives null for a type with nothing attached.
    /// </summary>
    public class AttachedModelDictionary : Dictionary<TypeInfo, AttachedModel>
    {
        public new AttachedModel this[TypeInfo aTypeInfo]
        {
            get
            {
                AttachedModel lModel;
                return TryGetValue(aTypeInfo, out lModel) ? lModel : null;
            }
            set { base[aTypeInfo] = value; }
        }

        /// <summary>
        /// Attaches a model under the TypeInfo of its own type.
        /// </summary>
        public void Attach(AttachedModel aModel)
        {
            base[TypeInfoManager.GetTypeInfo(aModel.GetType())] = aModel;
        }
    }

    /// <summary>
    /// All living models by Id.
    /// </summary>
    public class ModelRepository
    {
        private static ModelRepository sInstance;
        private readonly Dictionary<Guid, BaseModel> mModels = new Dictionary<Guid, BaseModel>();

        public static ModelRepository Instance
        {
            get { return sInstance ?? (sInstance = new ModelRepository()); }
        }

        public void Add(BaseModel aModel)
        {
            mModels[aModel.Id] = aModel;
        }

        /// <summary>
        /// Deletes a model: references to it no longer resolve.
        /// </summary>
        public void Remove(BaseModel aModel)
        {
            mModels.Remove(aModel.Id);
        }

        public BaseModel GetModel(Guid aId)
        {
            BaseModel lModel;
            return mModels.TryGetValue(aId, out lModel) ? lModel : null;
        }

        public T GetModel<T>(Guid aId) where T : class
        {
            return GetModel(aId) as T;
        }
    }

    public interface IModelReference
    {
        Guid Guid { get; }

        BaseModel BaseModel { get; }
    }

    /// <summary>
    /// A reference by Id, resolved through ModelRepository on every access. Two references are
    /// equal when they hold the same Id.
    /// </summary>
    public class ModelReference<T> : IModelReference where T : BaseModel
    {
        public ModelReference(Guid aGuid)
        {
            Guid = aGuid;
        }

        public Guid Guid { get; private set; }

        public T Model { get { return ModelRepository.Instance.GetModel<T>(Guid); } }

        public BaseModel BaseModel { get { return Model; } }

        public override bool Equals(object aOther)
        {
            var lOther = aOther as ModelReference<T>;
            return lOther != null && lOther.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }

    /// <summary>
    /// The model a dependency currently points at.
    /// </summary>
    public class CurrentModelReference
    {
        public CurrentModelReference(Guid aGuid)
        {
            Guid = aGuid;
        }

        public Guid Guid { get; private set; }

        public BaseModel Model { get { return ModelRepository.Instance.GetModel(Guid); } }

        public BaseModel BaseModel { get { return Model; } }
    }

    /// <summary>
    /// A reference held by a model (attachments, link targets, reference traits).
    /// </summary>
    public class ModelDependency : BaseModel
    {
        public ModelDependency()
        {
            CurrentModel = new CurrentModelReference(Guid.Empty);
        }

        public ModelDependency(HierarchicalModel aOwner, BaseModel aTarget)
        {
            Parent = aOwner;
            CurrentModel = new CurrentModelReference(aTarget.Id);
        }

        public CurrentModelReference CurrentModel { get; private set; }

        public bool IsCurrentModelValid
        {
            get { return CurrentModel.Model != null; }
        }
    }

    public interface IDiagramItem
    {
        string ExternalId { get; }

        long ShortId { get; }
    }

    public interface IColorizable
    {
        Types.Color BackgroundColor { get; }
    }

    /// <summary>
    /// A model shown on a flow or location diagram, with text, ids, template and attachments.
    /// </summary>
    public class DiagramItem : BusinessModel, IDiagramItem, Elravo.Models.General.ModelCustomization.ICustomizableModel, Elravo.Models.General.IAttachmentsHolder
    {
        public const string TextProperty = "Text";

        private readonly ArrayList mAttachments = new ArrayList();

        public string ExternalId { get; set; }

        public long ShortId { get; set; }

        public Elravo.Models.General.ModelCustomization.FeatureStorage FeatureStorage { get; set; }

        public ICollection Attachments { get { return mAttachments; } }

        public void Attach(BaseModel aTarget)
        {
            mAttachments.Add(new ModelDependency(this, aTarget));
        }
    }

    /// <summary>
    /// A diagram item with input and output pins.
    /// </summary>
    public class ConnectableModel : DiagramItem
    {
        public ConnectableModel()
        {
            InputPins = new List<Pin>();
            OutputPins = new List<Pin>();
        }

        public List<Pin> InputPins { get; private set; }

        public List<Pin> OutputPins { get; private set; }

        public Pin AddInputPin(string aExpression)
        {
            return AddPin(InputPins, aExpression);
        }

        public Pin AddOutputPin(string aExpression)
        {
            return AddPin(OutputPins, aExpression);
        }

        private Pin AddPin(List<Pin> aPins, string aExpression)
        {
            var lPin = new Pin { DisplayName = aExpression, PinIndex = aPins.Count, Parent = this };
            aPins.Add(lPin);
            return lPin;
        }
    }

    /// <summary>
    /// A connection point of a ConnectableModel; DisplayName holds its expression.
    /// </summary>
    public class Pin : BaseModel
    {
        public int PinIndex { get; set; }
    }

    public interface IProjectRoot
    {
    }

    /// <summary>
    /// The root of the project's model tree.
    /// </summary>
    public class RootModel : BusinessModel, IProjectRoot
    {
        private static RootModel sInstance;

        public static RootModel Instance
        {
            get { return sInstance ?? (sInstance = new RootModel()); }
        }

        /// <summary>
        /// The top-level model of the current project, the default for whole-project selections.
        /// </summary>
        public BusinessModel DefaultModel()
        {
            return Elravo.Models.ElravoApp.Instance.CurrentProject;
        }
    }
}
