/*
 * Exports a Note by copying the Content element of its cached markup document into a NoteContent
 * block. DumpNoteContent recurses over the element tree, prefixing element names with "n:",
 * copying attributes, and writing text nodes as element values. Any EntityGuid attribute is also
 * registered as a guid reference.
 */
using Elravo.Models.Notes;
using Elravo.Utils.Qml;
using System;

namespace Elravo.Reporting.XmlContentExport.Converters
{
    [ExportClass(typeof(Note))]
    public class NoteConverter : ConverterBase
    {
        protected NoteConverter()
        {
            this.ExportText = true;
        }

        public override bool Convert(Elravo.ModelFramework.BaseModel aModel, ExportContext aContext)
        {
            var note = aModel as Note;
            if (note == null)
            {
                throw new ArgumentException("aModel is not of type Note!");
            }

            var xml = note.CachedScratchMl;
            // A note without a cached document exports no NoteContent block.
            if (xml != null)
            {
                var noteContent = xml.DocumentElement["Content"];
                aContext.Begin("NoteContent");
                aContext.AddProperty("Count", 1);
                DumpNoteContent(aContext, noteContent);
                aContext.End();
            }

            return true;
        }

        private void DumpNoteContent(ExportContext aContext, QmlElementNode aNode)
        {
            // A Selection element is dropped together with its whole subtree.
            if (aNode.TagName == "Selection")
                return;

            aContext.Begin("n:" + aNode.TagName);
            foreach (var kvp in aNode.Attributes)
            {
                if (kvp.Key == "EntityGuid")
                {
                    Guid guid;
                    try
                    {
                        // A value that cannot be parsed makes the Guid constructor throw. The
                        // empty catch then skips registration, but the raw value is still written
                        // as a property below.
                        guid = new Guid(kvp.Value);
                        // An empty guid is neither registered nor written, because continue also
                        // skips the AddProperty call.
                        if (guid == Guid.Empty)
                            continue;
                        aContext.RegisterGuidRef(guid);
                    }
                    catch
                    {
                    }
                }
                // Attribute names that already contain a colon keep it, and all others get the
                // "n:" prefix. For example, "Style" becomes "n:Style", while "x:Id" stays as it
                // is.
                aContext.AddProperty((kvp.Key.IndexOf(':') < 0 ? "n:" : string.Empty) + kvp.Key, kvp.Value);
            }

            foreach (var node in aNode.Nodes)
            {
                var elem = node as QmlElementNode;
                if (elem != null)
                {
                    DumpNoteContent(aContext, elem);
                    continue;
                }
                var textNode = node as QmlTextNodeBase;
                if (textNode != null)
                {
                    // Text nodes become the value of the element currently open. Child elements
                    // are written recursively into that element as well.
                    aContext.SetValue(textNode.Text);
                }
                else
                {
                    Utils.StaticUtils.DebugUtils.Fail("Unexpected QmlNode for NoteConverter. Type={0}", node.GetType());
                }


            }
            aContext.End();
        }
    }
}
