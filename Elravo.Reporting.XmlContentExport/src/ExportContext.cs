using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Elravo.Localization;
using Elravo.Models.General;
using Elravo.Models.General.ModelCustomization;
using Elravo.Models.Worlds;
using Elravo.ModelFramework;
using Elravo.ModelFramework.Localization;
using Elravo.ModelFramework.Types;
using Elravo.Utils;
using Elravo.Utils.Logger;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using Color = Elravo.ModelFramework.Types.Color;


namespace Elravo.Reporting.XmlContentExport
{
	/// <summary>
	/// Represents a enumeration "stack".
	/// </summary>
	public class ExportContext
	{
		private QmlElementNode mCurrentElement;
		private Stack<QmlElementNode> mCurrentElementStack;
		private string mActiveAttribute;
		private Dictionary<string, string> mPendingAttributes;
		private bool mCanCreateChild;
		private ILogger mLogger;
		private XmlExport mOwner;
		private HashSet<Guid> mGuids;
		private HashSet<Guid> mGuidRefs;

		public ILogger Logger
		{
			get { return mLogger; }
			// Null is replaced by a logger that does nothing, so Logger calls never need a null
			// check.
			set { mLogger = value ?? new DummyLogger(); }
		}

		public List<Guid> DeadReferences { get; private set; }

		public CultureInfo ExportCulture { get; private set; }

		public QmlDocument Document { get; private set; }

		public List<string> Errors { get; set; }

		private static readonly char[] EscapedCharacters = new []{'\r', '\n', '<', '>', '"', '\'', '&'};
		/// <inheritdoc />
		public ExportContext() : this(null)
		{
		}

		public ExportContext(XmlExport aOwner)
		{
			mOwner = aOwner;
			Reset();
		}

		public void Reset()
		{

			// Every reset starts a fresh document with the document node as the only open level.
			// The stack, pending attributes, id sets and errors are cleared with it, and the
			// logger is reset too.
			Document = new QmlDocument() { WriteXmlDeclaration = true };
			mCurrentElement = Document;
			mCurrentElementStack = new Stack<QmlElementNode>();
			mActiveAttribute = null;
			mPendingAttributes = new Dictionary<string, string>();
			mCanCreateChild = true;
			mLogger = ApplicationManifest.GetLogger();
			// en-US fixes number and date formatting regardless of the machine's culture.
			ExportCulture = CultureInfo.GetCultureInfo("en-US");

            mGuids = new HashSet<Guid>();
            mGuidRefs = new HashSet<Guid>();
            Errors = new List<string>();
		}

        public void RegisterAdditionalObject(BaseModel aObject)
        {
            // Requires an owner. The parameterless constructor leaves it null, and the call is
            // then skipped after the verification failure.
            if (DebugUtils.Verify(mOwner != null, "Trying to access non-existent export context owner! Inform JoMa!"))
            {
                mOwner.RegisterAdditionalObject(aObject);
            }
        }

        public void AddError(string aError, params object[] aParams)
        {
            // aError is a composite format string. Braces not meant as placeholders must be
            // doubled, or string.Format throws FormatException.
            Errors.Add(string.Format(aError, aParams));
        }

        /// <summary>
		/// Creates the next element in the hierarchy and marks it as the current element.
		/// </summary>
		/// <param name="aName">The name of the now active element.</param>
		/// <returns>True if the element was successfully created.</returns>
		public bool Begin(string aName)
		{
			// Checks run before any state changes, so a rejected call leaves the stack, the
			// pending attributes and the open key as they were.
			if (mCurrentElement == null)
			{
				throw new InvalidOperationException("Can't create an element after finishing the document.");
			}
			if (mActiveAttribute != null)
			{
				throw new InvalidOperationException($"Can't create element \"{aName}\" while attribute \"{mActiveAttribute}\" is still open!");
			}
			if (!mCanCreateChild)
			{
				throw new InvalidOperationException($"Can't create child because value has been set.");
			}
			// Pending attributes belong to the current element and must be flushed before the
			// child is added. Otherwise they would land on the child once it becomes current.
			FlushAttributes();
			QmlElementNode child = new QmlElementNode(aName);
			mCurrentElement.AddNode(child);
			mCurrentElementStack.Push(mCurrentElement);
			mCurrentElement = child;
			mCanCreateChild = true;
			return true;
		}

		/// <summary>
		/// Closes the current element and sets it's parent as the new, current element.
		/// </summary>
		/// <returns>True if the operation was successful.</returns>
		public bool End()
		{
		    // Closing at document level has no parent to pop, so Begin and End must pair up.
		    // Without this check the stack pop would fail with a less telling error.
		    if (mCurrentElement == Document)
		    {
		        throw new InvalidOperationException("XmlExportWriter.End() can only be called after XmlExportWriter.Begin().");
		    }
		    // Attributes still pending belong to the element being closed, so they are flushed
		    // before the parent becomes current.
		    FlushAttributes();
			// The parent becomes current again. Closing the top-level element sets mCanCreateChild
			// to false, so Begin then refuses a second root element and the document keeps a
			// single root.
			mCurrentElement = mCurrentElementStack.Pop();
		    mCanCreateChild = mCurrentElement != Document;
			return true;
		}

		/// <summary>
		/// Saves results to an arbitrary file.
		/// </summary>
		/// <param name="aPath">The name of the file that should be created. If it already exists, it will be overwritten.</param>
		public void SaveToFile(string aPath)
		{

            // The file is written tab-indented, and the declaration names UTF-8 with a byte order
            // mark.
            var settings = new QmlWriteSettings()
            {
                IndentionMode = IndentionMode.Tabs,
                DeclarationEncoding = new UTF8Encoding(true)
            };

		    Document.SaveToFile(aPath, settings);
		}

        public void SaveToStream(Stream aStream)
        {

            // The stream gets the document's default write settings, not the tab and UTF-8
            // settings used for files.
            Document.SaveToStream(aStream);
        }

        public void SaveToWriter(TextWriter aWriter)
        {

            // No encoding is set here, because the TextWriter already decides the encoding.
            QmlWriteSettings settings = new QmlWriteSettings()
            {
                IndentionMode = IndentionMode.Tabs,
            };

            Document.WriteTo(aWriter, settings);
        }

        private void FlushAttributes()
		{
             if (mPendingAttributes.Count > 0)
			{
				foreach (var kvp in mPendingAttributes)
				{
					mCurrentElement.Attributes.Add(kvp.Key, kvp.Value);
				}
				mPendingAttributes.Clear();
			}
		}

		/// <summary>
		/// Set a "key" (name) that will be used for the next element/attribute you are going to create.
		/// </summary>
		/// <remarks>
		/// The following will greate a new "test" element: 
		/// <example>
		/// writer.SetKey("Name");
		/// writer.SetValue("test");
		/// </example>
		/// This will extend the current element with an attribute "Name" of value "test":
		/// <example>
		/// <item aName="test"/>
		/// </example>
		/// </remarks>
    	/// <param name="aKey">The key.</param>
		public bool SetKey(string aKey)
		{
			// ReSharper disable once InvertIf
			if (mActiveAttribute != null)
			{
				// A second key while one is still open is logged and rejected. The first key stays
				// active and its value is still expected.
				Logger.Error( "Trying to create an attribute \"{0}\"while the attribute \"{1}\"has not yet been closed.", aKey, mActiveAttribute);
				return false;
			}

			mActiveAttribute = aKey;
			return true;
		}

		/// <summary>
		/// Set a value that will be used for the next element/attribute you are going to create.
		/// </summary>
		/// <remarks>
		/// The following will greate a new "test" element: 
		/// <example>
		/// writer.SetKey("Name");
		/// writer.SetValue("test");
		/// </example>
		/// This will extend the current element with an attribute "Name" of value "test":
		/// <example>
		/// <item aName="test"/>
		/// </example>
		/// </remarks>
    	/// <param name="aValue">The value.</param>
		public bool SetValue(int aValue)
		{
			// The fixed export culture keeps numbers independent of the machine's regional
			// settings.
			return SetValue(aValue.ToString(ExportCulture));
		}

		/// <summary>
		/// Set a value that will be used for the next element/attribute you are going to create.
		/// </summary>
		/// <remarks>
		/// The following will greate a new "test" element: 
		/// <example>
		/// writer.SetKey("Name");
		/// writer.SetValue("test");
		/// </example>
		/// This will extend the current element with an attribute "Name" of value "test":
		/// <example>
		/// <item aName="test"/>
		/// </example>
		/// </remarks>
    	/// <param name="aValue">The value.</param>
		public bool SetValue(Guid aValue)
		{
			return SetValue(aValue.ToString());
		}

		/// <summary>
		/// Set a value that will be used for the next element/attribute you are going to create.
		/// </summary>
		/// <remarks>
		/// The following will greate a new "test" element: 
		/// <example>
		/// writer.SetKey("Name");
		/// writer.SetValue("test");
		/// </example>
		/// This will extend the current element with an attribute "Name" of value "test":
		/// <example>
		/// <item aName="test"/>
		/// </example>
		/// </remarks>
    	/// <param name="aValue">The value.</param>
		public bool SetValue(bool aValue)
		{
			// Booleans are written as "1" and "0", not as "True" and "False".
			return SetValue(aValue ? "1" : "0");
		}

        /// <summary>
        /// Set a value that will be used for the next element/attribute you are going to create.
        /// </summary>
        /// <remarks>
        /// The following will greate a new "test" element: 
        /// <example>
        /// writer.SetKey("Name");
        /// writer.SetValue("test");
        /// </example>
        /// This will extend the current element with an attribute "Name" of value "test":
        /// <example>
        /// <item aName="test"/>
        /// </example>
        /// </remarks>
        /// <param name="aValue">The value.</param>
        public bool SetValue(string aValue)
		{
            return SetValue(aValue, false);
        }
	    
        /// <summary>
		/// Set a value that will be used for the next element/attribute you are going to create.
		/// </summary>
		/// <remarks>
		/// The following will greate a new "test" element: 
		/// <example>
		/// writer.SetKey("Name");
		/// writer.SetValue("test");
		/// </example>
		/// This will extend the current element with an attribute "Name" of value "test":
		/// <example>
		/// <item aName="test"/>
		/// </example>
		/// </remarks>
    	/// <param name="aValue">The value.</param>
        public bool SetValue(string aValue, bool aRaw)
		{
			// SetKey followed by SetValue writes an attribute. SetValue alone writes text content.
			if (mActiveAttribute != null)
			{
				// The value is only queued here and reaches the element on the next Begin or End.
				// A key already pending on this element makes Dictionary.Add throw
				// ArgumentException. A null value is stored as it is.
				mPendingAttributes.Add(mActiveAttribute, aValue);
				mActiveAttribute = null;
			}
			else
			{
		        // With no open key, the value becomes element text. Null or empty text adds no
		        // node, so the element stays empty.
		        if (string.IsNullOrEmpty(aValue))
		        {
		            return true;
		        }

			    // Raw values go into a CDATA node rather than escaped text. Callers decide this
			    // through NeedsRaw.
			    if (aRaw)
			    {
			        mCurrentElement.AddNode(new QmlCDataNode(aValue));
			    }
			    else
			    {
			        mCurrentElement.AddText(aValue);
			    }
			}

			return true;
		}

		/// <summary>
		/// Disposes of this object.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// When a BaseModel is exported, it's Guid is added via RegisterGuid to the XML's internal Guid lookup table.
		/// This is necessary to cross check references, to build the TOC, when cutting nodes for single file export, and other stuff.
		/// </summary>
		/// <param name="aGuid">BaseModel Guid to register.</param>
		public void RegisterGuid(Guid aGuid)
		{
			// The set ignores duplicates, so registering the same id more than once is harmless.
			if (!mGuids.Contains(aGuid))
			{
				mGuids.Add(aGuid);
			}
		}

		/// <summary>
		/// When a BaseModel references another one, it's Guid is added via RegisterGuidRef to the XML's internal Guid reference lookup table.
		/// This is necessary to cross check GuidRef (reference) values and is a first step in creating dead reference exports (used in character vocalization, auto character sheets and localization exports).
		/// </summary>
		/// <param name="aGuid">Referenced BaseModel Guid to register.</param>
		public void RegisterGuidRef(Guid aGuid)
		{
			if (!mGuidRefs.Contains(aGuid))
			{
				mGuidRefs.Add(aGuid);
			}
		}

		/// <summary>
		/// After the export is finished, you can call this method to calculate the list of all Guids that are actually referenced but do not exist in the export itself.
		/// The results are written to the XML's DeadReferences member.
		/// </summary>
		public void CalculateDeadReferences()
		{
			// Referenced ids with no matching written id. For example, refs {A, B} and written {B,
			// C} give [A]. Call this only after the whole export has run, since later writes can
			// still register ids.
			DeadReferences = new List<Guid>(from t in mGuidRefs where !mGuids.Contains(t) select t);
		}

		/// <summary>
		/// AddProperty is used to add a Property to a BaseModel. Usually AddProperty is used inside a Begin() and End() block to fill a BaseModel inner type.  Thus, it helps to create blueprint entities or custom properties of models.
		/// At least within a export method. This is NOT to be misunderstood with the QML attribute!
		/// </summary>
		/// <param name="aPropertyName">The name of the property (aka. QML attribute).</param>
		/// <param name="aPropertyValue">The value of the property to export.</param>
		public void AddProperty(string aPropertyName, object aPropertyValue)
		{
			SetKey(aPropertyName);
			// Values are formatted with the fixed export culture. A null value becomes an empty
			// attribute.
			SetValue(string.Format(ExportCulture, "{0}", aPropertyValue));
		}

		/// <summary>
		/// AddProperty is used to add a Property to a BaseModel. Usually AddProperty is used inside a Begin() and End() block to fill a BaseModel inner type. 
		/// Thus, it helps to create blueprint entities or custom properties of models. At least within a export method. This is NOT to be misunderstood with the QML attribute!
		/// </summary>
		/// <param name="aPropertyName">The name of the property (aka. QML attribute).</param>
		/// <param name="aPropertyValue">The value of the property to export.</param>
		public void AddProperty(string aPropertyName, string aPropertyValue)
		{
			SetKey(aPropertyName);
			SetValue(aPropertyValue);
		}

		/// <summary>
		/// AddProperty is used to add a Property to a BaseModel. Usually AddProperty is used inside a Begin() and End() block to fill a BaseModel inner type. 
		/// Thus, it helps to create blueprint entities or custom properties of models. At least within a export method. This is NOT to be misunderstood with the QML attribute!
		/// </summary>
		/// <param name="aPropertyName">The name of the property (aka. QML attribute).</param>
		/// <param name="aValue">The value of the property to export.</param>
		public void AddProperty(string aPropertyName, DateTime aValue)
		{
			SetKey(aPropertyName);
			// The value is converted to UTC and then written in the sortable pattern
			// yyyy-MM-ddTHH:mm:ss with a literal Z appended. A value of Kind Unspecified is
			// treated as local time by ToUniversalTime.
			SetValue(string.Format(ExportCulture, "{0:s}Z", aValue.ToUniversalTime()));
		}

		/// <summary>
		/// This method is used to add a Guid property, see AddProperty for details.
		/// The Guid value is passed to RegisterGuid.
		/// </summary>
		/// <param name="aPropertyName">The name of the property. Leave blank or NULL for "Guid".</param>
		/// <param name="aPropertyValue">The value of the property to export.</param>
		public void AddGuidProperty(string aPropertyName, Guid aPropertyValue)
		{
			// An empty Guid is neither written nor registered, so it never counts as an exported
			// object.
			if (aPropertyValue == Guid.Empty)
			{
				return;
			}
			SetKey(string.IsNullOrEmpty(aPropertyName) ? "Guid" : aPropertyName);
			SetValue(aPropertyValue);
			// Only ids registered here count as present when dead references are calculated.
			RegisterGuid(aPropertyValue);
		}

		/// <summary>
		/// This is the default method to export any kind of references. 
		/// </summary>
		/// <param name="aPropertyName">The name of the property. Leave blank or NULL for "GuidRef".</param>
		/// <param name="aPropertyValue">The value of the property to export.</param>
		public void AddGuidRefProperty(string aPropertyName, Guid aPropertyValue)
		{
			AddGuidRefProperty(aPropertyName, aPropertyValue, false);
		}
		/// <summary>
		/// This is the default method to export any kind of references. 
		/// </summary>
		/// <remarks>
		/// The optional aSuppressWhenEmpty parameter might be used to supress the creation of an XML-Attribute if the aPropertyValue is an empty
		/// Guid. This optional parameter is needed for helper methods that export complete model or property dependencies like ExportModelDependency.
		/// </remarks>
		/// <param name="aPropertyName">The name of the property. Leave blank or NULL for "GuidRef".</param>
		/// <param name="aPropertyValue">The value of the property to export.</param>
		/// <param name="aSuppressWhenEmpty">If this is true and the guid to export is empty, nothing will be exported (no GuidRef tag at all).</param>
		public void AddGuidRefProperty(string aPropertyName, Guid aPropertyValue, bool aSuppressWhenEmpty)
		{
			// An empty Guid is written as an attribute unless aSuppressWhenEmpty is set. It is
			// never registered as a reference, so empty links cannot count as dead.
			if (aPropertyValue == Guid.Empty)
			{
				if(aSuppressWhenEmpty == true)
				{
					return;
				}
			}

			SetKey(string.IsNullOrEmpty(aPropertyName) ? "GuidRef" : aPropertyName);
			SetValue(aPropertyValue);

			if (aPropertyValue != Guid.Empty)
			{
				RegisterGuidRef(aPropertyValue);
			}
		}

        public bool NeedsRaw(string aValue)
        {
            // True only when the value holds a line break, '<', '>', a quote or '&'. Such values
            // are written as CDATA so the text survives as it is. Null or empty gives false.
            bool rawString = !String.IsNullOrEmpty(aValue) && aValue.IndexOfAny( EscapedCharacters ) >= 0;
            return rawString;
        }

        /// <summary>
        /// Writes a boolean value ("1" or "0") into a new element. Nothing is written as value when aValue has no value.
        /// </summary>
        /// <param name="aName">The name of the entry to export.</param>
        /// <param name="aValue">The value to export.</param>
        /// <param name="aNameAsElementName">
        ///   If true, the generated XML node will be named aName. Otherwise the written node will be typed Boolean with Name="{aName}".
        /// </param>
        public void WriteBoolean(string aName, bool? aValue, bool aNameAsElementName)
        {
            if (aNameAsElementName)
            {
                Begin(aName);
            }
            else
            {
                // In typed form the element is "Boolean" and the caller's name goes into the Name
                // attribute.
                Begin("Boolean");
                AddProperty("Name", aName);
            }

            // A null value leaves the element empty. True and false are written as "1" and "0".
            if (aValue.HasValue)
            {
                SetValue(aValue.Value);
            }
            End();
        }

        public void WriteBoolean(string aName, bool aValue)
        {
            WriteBoolean(aName, aValue, true);
        }

        public void WriteString(string aName, string aValue, bool aNameAsElementName)
        {
            WriteNamedElement(aNameAsElementName, aName, "String", aValue);
        }

        public void WriteString(string aName, string aValue)
        {
            WriteString(aName, aValue, true);
        }

        public void WriteNumber(string aName, object aValue, bool aNameAsElementName)
        {
            string exportString = string.Empty;
            if (aValue != null)
            {
                // A null number writes an empty element. Other values are formatted with the fixed
                // export culture, so decimals use '.'.
                exportString = string.Format(ExportCulture, "{0}", aValue);
            }

            WriteNamedElement(aNameAsElementName, aName, "Number", exportString);
        }

        public void WriteNumber(string aName, object aValue)
        {
            WriteNumber(aName, aValue, true);
        }

        public void WriteDate(string aName, DateTime aValue, bool aNameAsElementName)
        {
            // The date is written in the same UTC form as AddProperty(DateTime), so both forms
            // read back the same way.
            string exportString = string.Format(ExportCulture, "{0:s}Z", aValue.ToUniversalTime());
            WriteNamedElement(aNameAsElementName, aName, "Date", exportString);
        }

        public void WriteDate(string aName, DateTime aValue)
        {
            WriteDate(aName, aValue, true);
        }
        
        /// <summary>
        /// Writes a empty container (list, set, ...) with the "Count" attribute set to 0.
        /// </summary>
        /// <param name="aName">Name of the container.</param>
        public void WriteEmptyContainter(string aName)
        {
            Begin(aName);
            // Count="0" marks the container as present but empty.
            SetKey("Count");
            SetValue(0);
            End();
        }

        /// <summary>
        /// Used by all the helper methods that write out named elements (aka. <XYZType Name="...">...</XYZType> or 
        /// <XYZ>...</XYZ>). Records the string or new node necessary.
        /// </summary>
        /// <remarks>
        /// Do not use this directly.
        /// </remarks>
        /// <param name="aNameAsElementName">Internal helper parameter.</param>
        /// <param name="aPropertyName">The name of the property (aka. QML attribute).</param>
        /// <param name="aTagName">The name of the tag (aka. the Type of the named element).</param>
        /// <param name="aValue">The string value to assign to the node.</param>
        public void WriteNamedElement(bool aNameAsElementName, string aPropertyName, string aTagName, string aValue)
        {
            // Either the element carries aPropertyName as its tag, or it is typed by aTagName and
            // carries Name="aPropertyName". Values containing markup characters become CDATA.
            if (aNameAsElementName)
            {
                Begin(aPropertyName);
                SetValue(aValue, NeedsRaw(aValue));
                End();
            }
            else
            {
                Begin(aTagName);
                AddProperty("Name", aPropertyName);
                SetValue(aValue, NeedsRaw(aValue));
                End();
            }
        }

        /// <summary>
        /// Used to export referenced-by-attribute localized strings into a new element (Being-End, with aPropertyName as the tag name).
        /// A localized string reference instance has the following format:
        ///   <example language="xml">
        ///     <XYZ Count="5">
        ///       <LocalizedString Lang="...">
        ///     </XYZ>
        ///   </example>
        /// </summary>
        /// <param name="aModel">The model to get the MLT from.</param>
        /// <param name="aPropertyName">The name of the language text property (aka. QML attribute).</param>
        /// <param name="aPropertyNameAsElementName">
        ///   If true, the generated XML node will be aName with no inner node typening. The format will be:
        ///   <example language="xml">
        ///     <XYZ>
        ///       <Count>
        ///       <LocalizedString Lang="...">
        ///     </XYZ>
        ///   </example>
        ///   Otherwise the written node will be typed LocalizableText (which is the style for all other non-MLT types).
        /// </param>
        public void WriteLocalizedText(BusinessModel aModel, string aPropertyName, bool aPropertyNameAsElementName)
        {
            // The dictionary may be null. In that case an element with Count="0" and no
            // LocalizedString children is written.
            LanguageTextsDictionary ltd = ConvertHelper.GetLanguageTextsDictionary(aModel, aPropertyName);
            WriteLanguageTextDictionary(aPropertyName, ltd, aPropertyNameAsElementName);
        }

        /// <summary>
        /// Used to export referenced-by-attribute localized strings into a new element (Being-End). 
        /// A localized string reference instance has the following format:
        ///   <example language="xml">
        ///     <LocalizableText Name="XYZ" Count="5">
        ///       <LocalizedString Lang="...">
        ///     </LocalizableText>
        ///   </example>
        /// </summary>
        /// <param name="aModel">The model to get the MLT from.</param>
        /// <param name="aPropertyName">The name of the language text property (aka. QML attribute).</param>
        /// <param name="aElementName">The element name to be used instead of the localized string type.</param>
        public void WriteLocalizedText(BusinessModel aModel, string aPropertyName, string aElementName)
        {
            LanguageTextsDictionary ltd = ConvertHelper.GetLanguageTextsDictionary(aModel, aPropertyName);
            WriteLanguageTextDictionary(aPropertyName, ltd, aElementName);
        }

        /// <summary>
        /// Used to export referenced-by-attribute localized strings into a new element (Being-End). 
        /// A localized string reference instance has the following format:
        ///   <example language="xml">
        ///     <LocalizableText Name="XYZ" Count="5">
        ///       <LocalizedString Lang="...">
        ///     </LocalizableText>
        ///   </example>
        /// </summary>
        /// <param name="aModel">The model to get the MLT from.</param>
        /// <param name="aPropertyName">The name of the language text property (aka. QML attribute).</param>
        public void WriteLocalizedText(BusinessModel aModel, string aPropertyName)
        {
            WriteLocalizedText(aModel, aPropertyName, true);
        }

        /// <summary>
        /// Helper method that exports a ElravoMultiLanguageText (either using the referenced-by-attribute version or the containing version).
        /// You may use the other variant of WriteLocalizedText when you need to write out the node in user supplied container format (not using 
        /// this returned value at all).
        /// </summary>
        /// <param name="aText">The ElravoMultiLanguageText to export.</param>
        /// <param name="aName">Optional (string.Empty or null leads to the default of "Text"): The name of the node (aka. QML attribute).</param>
        /// <param name="aIsLocalizable">If false only the unlocalized text is exported (no container generation - just the value of LocalizableText[aName="Unlocalized"] is written).</param>
        /// <param name="aNameAsElementName">
        ///   If true, the generated XML node will be aName with no inner node typening. The format will be:
        ///   <example language="xml">
        ///     <XYZ>
        ///       <Count>
        ///       <LocalizedString Lang="...">
        ///     </XYZ>
        ///   </example>
        ///   Otherwise the written node will be typed LocalizableText (which is the style for all other non-MLT types).
        /// </param>
        public void WriteLocalizedText(ElravoMultiLanguageText aText, string aName, bool aIsLocalizable, bool aNameAsElementName)
        {
            LanguageTextsDictionary ltd = aText.Strings;
            if (ltd == null)
            {
                return;
            }

            // Non-localized output is a plain string holding the unlocalized entry, or an empty
            // element when that entry is missing. A null dictionary writes nothing at all.
            if (!aIsLocalizable)
            {
                string defaultText;
                WriteString(aName, ltd.TryGetValue(CommonConsts.sUnlocalizedStringLanguageId, out defaultText) ? defaultText : string.Empty, aNameAsElementName);
            }
            else
            {
                WriteLanguageTextDictionary(aName, ltd, aNameAsElementName);
            }
        }

        /// <summary>
        /// Helper method that exports a ElravoMultiLanguageText using the LocalizableText type notation from above.
        /// You may use the other variant of WriteLocalizedText when you need to write out the node in user supplied container format (not using 
        /// this returned value at all).
        /// </summary>
        /// <param name="aText">The ElravoMultiLanguageText to export.</param>
        /// <param name="aName">Optional (string.Empty or null leads to the default of "Text"): The name of the node (aka. QML attribute).</param>
        /// <param name="aIsLocalizable">If false only the unlocalized text is exported (no container generation - just the value of LocalizableText[aName="Unlocalized"] is written).</param>
        public void WriteLocalizedText(ElravoMultiLanguageText aText, string aName, bool aIsLocalizable)
        {
            WriteLocalizedText(aText, aName, aIsLocalizable, true);
        }

        /// <summary>
        /// Helper method that exports a LanguageTextsDictionary instance to the LocalizableText notation (as written somewhere above).
        /// </summary>
        /// <param name="aName">The name of the entry to export (aka. QML attribute). This serializes to the <ElravoMultiLanguageText Name="{aName}" ..> part.</param>
        /// <param name="aLtd">The language dictionary to export.</param>
        /// <param name="aNameAsElementName">
        ///   If true, the generated XML node will be aName with no inner node typening. The format will be:
        ///   <example language="xml">
        ///     <XYZ>
        ///       <Count>
        ///       <LocalizedString Lang="...">
        ///     </XYZ>
        ///   </example>
        ///   Otherwise the written node will be typed LocalizableText (which is the style for all other non-MLT types).
        /// </param>
        private void WriteLanguageTextDictionary(string aName, LanguageTextsDictionary aLtd, bool aNameAsElementName)
        {
            if (aNameAsElementName)
            {
                Begin(aName);
            }
            else
            {
                Begin("LocalizableText");
                AddProperty("Name", aName);
            }

            // Count is always written, and is 0 when the dictionary is null. That keeps the
            // element shape the same for readers.
            AddProperty("Count", aLtd == null ? 0 : aLtd.Count);
            if (aLtd != null)
            {
                foreach (KeyValuePair<int, string> kvp in aLtd)
                {
                    Begin("LocalizedString");
                    // Each language key is turned into its language tag string before it is
                    // written as Lang.
                    AddProperty("Lang", ConvertHelper.GetLCIDString(kvp.Key));
                    SetValue(kvp.Value, NeedsRaw(kvp.Value));
                    End();
                }
            }
            End();
        }

        /// <summary>
        /// Helper method that exports a LanguageTextsDictionary instance to the LocalizableText notation (as written somewhere above).
        /// </summary>
        /// <param name="aName">The name of the entry to export (aka. QML attribute).</param>
        /// <param name="aLtd">The language dictionary to export.</param>
        /// <param name="aElementName">The element name to be used instead of the localized string type.</param>
        private void WriteLanguageTextDictionary(string aName, LanguageTextsDictionary aLtd, string aElementName)
        {
            // aName is not used here. The element is named aElementName and carries no Name
            // attribute.
            WriteLanguageTextDictionary(aElementName, aLtd, true);
        }

        /// <summary>
        /// Helper method that exports a Elravo.Types.Color instance.
        /// </summary>
        /// <param name="aName">The name of the entry to export (aka. QML attribute). This serializes to the <Color Name="{aName}" ..> part.</param>
        /// <param name="aColor">The color to export.</param>
        /// <param name="aNameAsElementName">
        ///   If true, the generated XML node will be aName with no inner node typening. The format will be:
        ///   <example language="xml">
        ///     <XYZ>(#......)</XYZ>
        ///   </example>
        ///   Otherwise the written node will be typed Color (which is the style for all other properties).
        /// </param>
        public void WriteColor(string aName, Elravo.ModelFramework.Types.Color aColor, bool aNameAsElementName)
        {
            System.Windows.Media.Color nativeColor /*(aka. NC)*/ = aColor.NativeColor;
            // Only RGB is written and alpha is dropped. For example, R=255, G=128, B=0 gives
            // "#FF8000".
            var hex = string.Format("#{0:X2}{1:X2}{2:X2}", nativeColor.R, nativeColor.G, nativeColor.B);
            WriteNamedElement(aNameAsElementName, aName, "Color", hex);
        }

        /// <summary>
        /// Helper method that exports a Elravo.Types.Color instance.
        /// </summary>
        /// <param name="aName">The name of the entry to export (aka. QML attribute). This serializes to the <Color Name="{aName}" ..> part.</param>
        /// <param name="aColor">The color to export.</param>
        public void WriteColor(string aName, Color aColor)
        {
            WriteColor(aName, aColor, true);
        }

        /// <summary>
        /// The default routine for counting elements in a collection 
        /// </summary>
        /// <param name="aObject">Object to count.</param>
        /// <returns>Whether the element is countable.</returns>
        public bool DefaultCount(object aObject)
        {
            // Counts every non-null object.
            return aObject != null;
        }

        /// <summary>
        /// A helper method to export collections and containers (empty containers will be exported as being empty) with a custom
        /// collection name AND element counter predicate (to let the user define duplicate entry filter rules or what to accept in theory).
        /// </summary>
        /// <param name="aCollection">The collection (aka. container) to export.</param>
        /// <param name="aName">The name to use when writing a new container (Being-Named-End).</param>
        /// <param name="aWriteFunction">The predelegate to be called that performs the writing operation of a single (countable) element. Example: Action<XmlExport, object> (IModelBase x) => { aExport.Write(HierarchicalModel:x); } will write out the model list of the parent class correctly.</param>
        /// <param name="aCountFunction">The predelegate to count each element. Please note that not all counted objects (see return value == true) need to be export (for example NULL). Example: yields true if the given object is a BaseModel (no fragments, chars, numbers, strings, null, ...).</param>
        public void WriteCollection(ICollection aCollection, string aName, Action<ExportContext, object> aWriteFunction, Func<object, bool> aCountFunction)
        {
            // A null or empty collection still produces the container, with Count="0", so readers
            // always find the element.
            if (aCollection == null || aCollection.Count == 0)
            {
                WriteEmptyContainter(aName);
                return;
            }

            int elementCount = aCollection.Cast<object>().Count(aCountFunction);
            if (elementCount == 0)
            {
                WriteEmptyContainter(aName);
                return;
            }

            // Count is the number of elements the count predicate accepts; every element is still
            // handed to aWriteFunction.
            Begin(aName);
            SetKey("Count");
            SetValue(elementCount);

            foreach (object element in aCollection)
            {
                aWriteFunction(this, element);
            }
            End();
        }

        /// <summary>
        /// A helper method to export collections (field, hash, bulk or aggregate types) with a custom
        /// element counter predicate (to let the user define duplicate entry filter rules or what to accept in theory).
        /// This method is helpful when lists need to be exported that do not have a container or contains duplicate entries.
        /// </summary>
        /// <param name="aCollection">The collection (aka. container) to export.</param>
        /// <param name="aWriteFunction">The predelegate to be called that performs the writing operation of a single (countable) element. Example: Action<XmlExport, object> (x) => { aExport.Write(HierarchicalModel:x); } will write out the model list of the parent class correctly.</param>
        /// <param name="aCountFunction">The predelegate to count each element. Please note that not all counted objects (see return value == true) need to be export (for example NULL). Example: yields true if the given object is a BaseModel (no fragments, chars, numbers, strings, null, ...).</param>
        public void WriteCollection(ICollection aCollection, Action<ExportContext, object> aWriteFunction, Func<object, bool> aCountFunction)
        {
            if (aCollection == null)
            {
                return;
            }

            // ReSharper disable once PossibleMultipleEnumeration
            int idx = aCollection.Cast<object>().Count(aCountFunction);

            AddProperty("Count", idx);
            // With zero accepted elements only Count="0" is written and no element is visited.
            if (idx == 0)
            {
                return;
            }

            // ReSharper disable once PossibleMultipleEnumeration
            foreach (object element in aCollection)
            {
                aWriteFunction(this, element);
            }
        }

        /// <summary>
        /// A helper method to export collections and containers (empty containers will be exported as being empty) with a custom
        /// collection name that calls the default/dummy counter predicate DefaultCount (anything != null is to be counted).
        /// </summary>
        /// <param name="aCollection">The collection (aka. container) to export.</param>
        /// <param name="aName">The name to use when writing a new container (Being-Named-End).</param>
        /// <param name="aWriteFunction">The predelegate to be called that performs the writing operation of a single (countable) element. Example: Action<XmlExport, object> (x) => { aExport.Write(HierarchicalModel:x); } will write out the model list of the parent class correctly. The attribute is optional.</param>
        public void WriteCollection(ICollection aCollection, string aName, Action<ExportContext, object> aWriteFunction)
        {
            WriteCollection(aCollection, aName, aWriteFunction, DefaultCount);
        }

        /// <summary>
        /// A helper method to export collections (field, hash, bulk or aggregate types) using the DefaultCount routine.
        /// </summary>
        /// <param name="aCollection">The collection (aka. container) to export.</param>
        /// <param name="aWriteFunction">The predelegate to be called that performs the writing operation of a single (countable) element. Example: Action<XmlExport, object> (x) => { aExport.Write(HierarchicalModel:x); } will write out the model list of the parent class correctly. The attribute is optional.</param>
        public void WriteCollection(ICollection aCollection, Action<ExportContext, object> aWriteFunction)
        {
            WriteCollection(aCollection, aWriteFunction, DefaultCount);
        }

        /// <summary>
        /// Check whether the dependency is valid.
        /// </summary>
        /// <param name="aDependency"></param>
        /// <returns></returns>
        public bool CheckModelDependency(ModelDependency aDependency)
        {
            // Accepts only dependencies with a non-empty Guid and a resolved model. This matches
            // what WriteModelDependency can write without an error.
            if (aDependency.CurrentModel.Guid == Guid.Empty)
	        {
                return false;
	        }

            BaseModel depOwnerInstance = aDependency.CurrentModel.Model;
            if (depOwnerInstance == null)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Helper method that exports a model dependency using the following approach:
		/// 
		///  << aName >> (usually set to "Reference" in calling method)
		///  	GuidRef = "|context.Model.Reference.Model.Guid|"
		///  <</aName>>
		///  
		/// The given name attribute will only be added if aNameAsElementName is set to false.
		/// </summary>
		/// <remarks>
		/// The current model and dependency must not be NULL! This function cannot be used to safely create Guid = empty references
		/// as this is forbidden (cannot have multi-reference GUID resolve system, sorry).
		/// </remarks>
		/// <param name="aDependency">The dependency to export.</param>
		/// <param name="aName">The name (eg. "Reference") to be used in the element creation process.</param>
        /// <param name="aNameAsElementName">If this is true, the XML tag will be named aName. Otherwise the name will be Name="{aName}".</param>
        public void WriteNamedModelDependency(ModelDependency aDependency, string aName, bool aNameAsElementName)
        {
            // An empty Guid still produces the element, with GuidRef set to the empty Guid. It is
            // not registered as a reference, so it never shows up among dead references.
            if (aDependency.CurrentModel.Guid == Guid.Empty)
            {
                WriteNamedGuidReference(aName, Guid.Empty, aNameAsElementName);
                return;
            }

            Guid parentId = aDependency.Parent != null ? aDependency.Parent.Id : Guid.Empty;
            
            BaseModel depOwnerInstance = aDependency.CurrentModel.Model;
            // A non-empty Guid whose model cannot be resolved writes nothing. It only adds an
            // error, so the parent ends up without this reference element.
            if (depOwnerInstance == null)
            {
                AddError("Model dependency {0} (parent: {1}) has broken reference to {2}!", aDependency.Id, parentId, aDependency.CurrentModel.Guid);
                return;
            }

            // A constraint violation is reported, but the reference is still written below.
            if (!aDependency.IsCurrentModelValid)
            {
                AddError("Model dependency {0} (parent: {1}) references model {2} ({3}) which is not satisfying all of its constraints!", aDependency.Id, parentId, aDependency.CurrentModel.Guid, aDependency.CurrentModel.BaseModel.DisplayName);
            }

            WriteNamedGuidReference(aName, aDependency.CurrentModel.Guid, aNameAsElementName);
        }

        /// <summary>
        /// Helper method that exports a model dependency using the following approach:
        /// 
        ///  <<XML-Element = Name (parameter)>> as a Named element.
        ///  	GuidRef = "|context.Model.Reference.Model.Guid|"
        ///  <</XML-ELement>>
        ///  
        /// </summary>
        /// <remarks>
        /// The current model and dependency must not be NULL! This function cannot be used to safely create Guid = empty references
        /// as this is forbidden (cannot have multi-reference GUID resolve system, sorry).
        /// </remarks>
        /// <param name="aDependency">The dependency to export.</param>
        /// <param name="aName">The name (eg. "Reference") to be used in the element creation process.</param>
        public void WriteNamedModelDependency(ModelDependency aDependency, string aName)
        {
            WriteNamedModelDependency(aDependency, aName, true);
        }

        /// <summary>
        /// Helper method that exports a model dependency using the following approach:
        /// 
        ///  << Reference >>
        ///  	GuidRef = "|context.Model.Reference.Model.Guid|"
        ///  <</Reference>>
        ///  
        /// </summary>
        /// <remarks>
        /// The current model and dependency must not be NULL! This function cannot be used to safely create Guid = empty references
        /// as this is forbidden (cannot have multi-reference GUID resolve system, sorry).
        /// </remarks>
        /// <param name="aContext">The current export context (usually "this").</param>
        /// <param name="aDependency">The dependency to export.</param>
        public void WriteModelDependency(ExportContext aContext, ModelDependency aDependency)
        {
            // This follows the same rules as WriteNamedModelDependency, with the element name
            // fixed to "Reference". aContext is not used, and output goes to this instance.
            if (aDependency.CurrentModel.Guid == Guid.Empty)
            {
                WriteNamedGuidReference("Reference", aDependency.CurrentModel.Guid, true);
                return;
            }

            BaseModel depOwnerInstance = aDependency.CurrentModel.Model;
            Guid parentId = aDependency.Parent != null ? aDependency.Parent.Id : Guid.Empty;
            if (depOwnerInstance == null)
            {
                AddError("Model dependency {0} (parent: {1}) has broken reference to {2}!", aDependency.Id, parentId, aDependency.CurrentModel.Guid);
                return;
            }

            if (!aDependency.IsCurrentModelValid)
            {
                AddError("Model dependency {0} (parent: {1}) references model {2} ({3}) which is not satisfying all of its constraints!", aDependency.Id, parentId, aDependency.CurrentModel.Guid, aDependency.CurrentModel.BaseModel.DisplayName);
            }

            WriteNamedGuidReference("Reference", aDependency.CurrentModel.Guid, true);
        }

        /// <summary>
        /// Helper method that exports a model reference using the following approach:
        /// 
        ///  <<XML-Element = Name (parameter)>> as a Named element.
        ///  	GuidRef = "|Reference.Guid|"
        ///  <</XML-ELement>>
        ///  
        /// </summary>
        /// <param name="aReference">The reference to export.</param>
        /// <param name="aName">The name (eg. "Reference") to be used in the element creation process.</param>
        public void WriteNamedModelReference(IModelReference aReference, string aName)
        {
            WriteNamedModelReference(aReference, aName, true);
        }

        /// <summary>
        /// Helper method that exports a model reference using the following approach:
        /// 
        ///  << XML-Element = Name (parameter) >> as a Named element when aNameAsElementName is false, otherwise "NamedReference").
        ///  	GuidRef = "|Reference.Guid|"
        ///  <</XML-Element>>
        ///  
        /// </summary>
        /// <param name="aReference">The reference to export.</param>
        /// <param name="aName">The name (eg. "Reference") to be used in the element creation process.</param>
        /// <param name="aNameAsElementName">If this is true, the XML tag will be named aName. Otherwise the name will be Name="{aName}".</param>
        public void WriteNamedModelReference(IModelReference aReference, string aName, bool aNameAsElementName)
        {
            // An empty reference is written as an element with an empty GuidRef. A non-empty
            // reference whose model is missing is skipped and added to Errors.
            if (aReference.Guid == Guid.Empty)
            {
                WriteNamedGuidReference(aName, aReference.Guid, aNameAsElementName);
                return;
            }

            BaseModel depOwnerInstance = aReference.BaseModel;
            if (depOwnerInstance == null)
            {
                AddError("Model with id {0} is missing!", aReference.Guid);
                return;
            }

            WriteNamedGuidReference(aName, aReference.Guid, aNameAsElementName);
        }

		/// <summary>
		/// This method is used internally by the Named ... writer helper methods to create <Named aName=... GuidRef=...></Named> or <aName GuidRef=..></aName> elements.
		/// </summary>
        /// <param name="aName">The name for the named or non-named element.</param>
        /// <param name="aGuid">The Guid value.</param>
        /// <param name="aNameAsElementName">If this is true, the XML tag will be named aName. Otherwise the name will be Name="{aName}".</param>
        public void WriteNamedGuidReference(string aName, Guid aGuid, bool aNameAsElementName)
		{
            if (aNameAsElementName)
            {
                Begin(aName);
                AddGuidRefProperty("GuidRef", aGuid);
                End();
            }
            else
            {
                // The generic element carries the name as a Name attribute, and the reference sits
                // beside it on the same element.
                Begin("NamedReference");
                SetKey("Name");
                SetValue(aName);
                AddGuidRefProperty("GuidRef", aGuid);
                End();
            }
		}

		/// <summary>
		/// This excellent helper method is used to dump enum references of IModelCustomizationProvider instances (eg. IPropertyType objects) like this:
		/// <EnumValueDefinition VE-YAML-ID="ElravoAPI.QML.Model.TextProperty::EnumValueDefinition">
		///  <EnumValueDefinition Count="2">
		///    <EnumValue VE-YAML-ID="ElravoAPI.QML.Model.TextProperty::...">
		///      <Value>0</Value>
		///      <TechnicalName>manual</TechnicalName>
		/// 	 <DisplayName VE-YAML-ID="...">
		/// 		<Count>1</Count>
		///        	<LocalizedString Lang="x-SYS">manual</LocalizedString>
		/// 	 <DisplayName/>
		///    <EnumValue/>
		///    <EnumValue VE-YAML-ID="ElravoAPI.QML.Model.TextProperty::...">
		///      <Value>1</Value>
		///      <TechnicalName>generated</TechnicalName>
		///      <DisplayName VE-YAML-ID="...">
		/// 		<Count>1</Count>
		///        	<LocalizedString Lang="x-SYS">generated</LocalizedString>
		/// 	 <DisplayName/>
		///    <EnumValue/>
		///  </EnumValueDefinition>
		/// <EnumValueDefinition/>
		/// </summary>
		/// <param name="aName">The name of the resulting named enum data entry.</param>
		/// <param name="aEnumTraitValueDefinition">The getter of the EnumTraitValueDefinition ({@link IEnumTraitValueTypeDefinition}) object instance</param>
		/// <param name="aIsLocalizable">True if we should write the localized texts (based on the design-time settings), false otherwise.</param>
		public void WriteEnumTraitValueDefinition(string aName, EnumTraitValueDefinition aEnumTraitValueDefinition, bool aIsLocalizable)
		{
			Begin(aName);
			// Count is the number of entries, and each entry produces exactly one EnumValue
			// element.
			AddProperty("Count", aEnumTraitValueDefinition.Entries.Count);
			foreach (var etve in aEnumTraitValueDefinition.Entries)
			{
				Begin("EnumValue");
				WriteNumber("Value", etve.Value);
				WriteString("TechnicalName", etve.TechnicalName);
				// Each entry's display name is written as a DisplayName element with its localized
				// strings.
				WriteLocalizedText(etve, "DisplayName");
				End();
            }
			End();
        }

		/// <summary>
		/// This method exports a instance of ReferenceStripTraitValueModelDependencyCollection and its ModelDependency items like this:
		/// <<List> (it's a metatype)
		///   <References Count="1">
		///     <Reference GuidRef="|Guid|"/>
		///   </References>
		/// <</List>>
		/// </summary>
		/// <param name="aName">The attribute name of the element.</param>
		/// <param name="aReferenceStripTraitValueModelDependencyCollection">The instance of the ReferenceStripTraitValueModelDependencyCollection to export (references do not require a checked-list).</param>
		public void WriteReferenceStripTraitValueModelDependencyCollection(string aName, ReferenceStripTraitValueModelDependencyCollection aReferenceStripTraitValueModelDependencyCollection)
		{
			Begin("References");
			AddProperty("Name", aName);
			// CheckModelDependency is the count predicate, so dependencies with an empty Guid or
			// no resolved model are left out of Count. WriteModelDependency still visits them,
			// writing an empty reference or recording an error.
			WriteCollection(aReferenceStripTraitValueModelDependencyCollection.ModelDependencies, (aCtx, aX) => WriteModelDependency(aCtx, aX as ModelDependency), aX => CheckModelDependency(aX as ModelDependency));
			End();
        }

        /// <summary>
        /// Method to export a Vertice collection (contains Point[] data).
        /// </summary>
        /// <param name="aVertices">The vertice collection to export.</param>
        public void WriteVertices(IList<WorldPoint> aVertices)
        {
            Begin("Vertices");
            AddProperty("Count", aVertices.Count);
            // Roughly 9 characters are reserved per point. Each point becomes "X,Y " in en-US
            // format, so (1,2) and (3.5,4) give "1,2 3.5,4" after the trailing space is trimmed.
            StringBuilder sb = new StringBuilder(aVertices.Count * 9);
            foreach (var value in aVertices)
            {
                sb.AppendFormat(ExportCulture, "{0},{1} ", value.X, value.Y);
            }
            // With no points the text is empty and SetValue adds no text node, leaving only
            // Count="0".
            SetValue(sb.ToString().Trim());
            End();
        }

        /// <summary>
        /// Method to export a preview image.
        /// </summary>
        public void WritePreviewImage(IPreviewImageViewBoxContainer aContainer)
        {
            // A container that also has a preview image asset goes down the asset path. Otherwise
            // the container's own Id is the reference and Mode is fixed to "Auto".
            var imageContainer = aContainer as IPreviewImageContainer;
            if (imageContainer != null)
            {
                WritePreviewImage(imageContainer);
                return;
            }

            Begin("PreviewImage");
            AddGuidRefProperty("GuidRef", aContainer.Id);
            AddProperty(nameof(ElravoPreviewImage.Mode), "Auto");

            var rect = aContainer.PreviewImageViewBox;
            // The ViewBox is written only for a non-empty Rect. Its edges are written as
            // MinX/MinY/MaxX/MaxY.
            if (!rect.IsEmpty)
            {
                Begin(nameof(ElravoPreviewImage.ViewBox));
                AddProperty("MinX", rect.Left);
                AddProperty("MinY", rect.Top);
                AddProperty("MaxX", rect.Right);
                AddProperty("MaxY", rect.Bottom);
                End();
            }
            End();
        }

        /// <summary>
        /// Method to export a preview image.
        /// </summary>
        /// <param name="aContainer">The container to export.</param>
        public void WritePreviewImage(IPreviewImageContainer aContainer)
        {
            // Without a resolved asset model, no PreviewImage element is written at all.
            if (aContainer.PreviewImageAsset == null || aContainer.PreviewImageAsset.CurrentModel == null)
            {
                return;
            }

            Begin("PreviewImage");
            // The guard above has already excluded a null CurrentModel, so the model Guid is
            // always the value taken here.
            AddGuidRefProperty("GuidRef", aContainer.PreviewImageAsset.CurrentModel != null ? aContainer.PreviewImageAsset.CurrentModel.Guid : aContainer.PreviewImageAsset.Id);
            AddProperty("Mode", aContainer.PreviewImageViewBoxMode);

            var rect = aContainer.PreviewImageViewBox;
            if (!rect.IsEmpty)
            {
                Begin("ViewBox");
                AddProperty(nameof(ElravoRectangle.MinX), rect.Left);
                AddProperty(nameof(ElravoRectangle.MinY), rect.Top);
                AddProperty(nameof(ElravoRectangle.MaxX), rect.Right);
                AddProperty(nameof(ElravoRectangle.MaxY), rect.Bottom);
                End();
            }
            End();
        }
    }
}
