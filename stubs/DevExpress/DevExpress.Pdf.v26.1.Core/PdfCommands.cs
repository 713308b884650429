// Stand-in for DevExpress: a page's or form's content as commands. Only the two operators the
// program reads become commands: Tf (PdfSetTextFontCommand) and Do (PdfPaintXObjectCommand); the
// other operators are left out.
using System.Collections.Generic;
using PdfSharp.Pdf.Content.Objects;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfCommandList : List<PdfCommand>
    {
        internal static PdfCommandList Read(PdfDocument document, CSequence content, Sharp.PdfDictionary resources)
        {
            PdfCommandList commands = new PdfCommandList();
            Add(commands, document, content, resources);
            return commands;
        }

        static void Add(PdfCommandList commands, PdfDocument document, CSequence sequence, Sharp.PdfDictionary resources)
        {
            foreach (CObject item in sequence)
            {
                CSequence nested = item as CSequence;
                if (nested != null)
                {
                    Add(commands, document, nested, resources);
                    continue;
                }
                COperator op = item as COperator;
                if (op == null)
                    continue;
                string resourceName = LastName(op.Operands);
                // In DevExpress every content operator becomes a command of its own kind; here
                // only Tf and Do add entries, so the count and positions of commands in this list
                // do not match the library's for the same content.
                if (op.OpCode.Name == "Tf")
                    commands.Add(new PdfSetTextFontCommand(document, Resource(resources, "/Font", resourceName)));
                else if (op.OpCode.Name == "Do")
                    commands.Add(new PdfPaintXObjectCommand(document, Resource(resources, "/XObject", resourceName)));
            }
        }

        static string LastName(CSequence operands)
        {
            for (int i = operands.Count - 1; i >= 0; i--)
            {
                CName name = operands[i] as CName;
                if (name != null)
                    return name.Name;
            }
            return null;
        }

        static Sharp.PdfDictionary Resource(Sharp.PdfDictionary resources, string category, string name)
        {
            if (name == null)
                return null;
            Sharp.PdfDictionary entries = SharpObjects.Dictionary(resources, category);
            return SharpObjects.Dictionary(entries, name.StartsWith("/") ? name : "/" + name);
        }
    }

    public abstract class PdfCommand
    {
        internal PdfCommand()
        {
        }
    }

    public class PdfSetTextFontCommand : PdfCommand
    {
        internal PdfSetTextFontCommand(PdfDocument document, Sharp.PdfDictionary fontDictionary)
        {
            Font = fontDictionary != null ? document.GetFont(fontDictionary) : null;
        }

        /// <summary>The font its Tf names in the resources, or null when the resources lack it.</summary>
        public PdfFont Font { get; }
    }

    public class PdfPaintXObjectCommand : PdfCommand
    {
        readonly PdfDocument document;
        readonly Sharp.PdfDictionary xObject;

        internal PdfPaintXObjectCommand(PdfDocument document, Sharp.PdfDictionary xObject)
        {
            this.document = document;
            this.xObject = xObject;
        }

        /// <summary>A PdfForm (one object per form) for a form XObject; null for any other or when missing.</summary>
        public PdfForm XObject
        {
            get { return SharpObjects.Name(xObject, "/Subtype") == "Form" ? document.GetForm(xObject) : null; }
        }
    }

    /// <summary>A form XObject; its commands are read against its own /Resources.</summary>
    public class PdfForm
    {
        readonly PdfDocument document;
        readonly Sharp.PdfDictionary dictionary;

        internal PdfForm(PdfDocument document, Sharp.PdfDictionary dictionary)
        {
            this.document = document;
            this.dictionary = dictionary;
        }

        public PdfCommandList Commands
        {
            get
            {
                byte[] data = SharpObjects.StreamData(dictionary) ?? new byte[0];
                CSequence content = PdfSharp.Pdf.Content.ContentReader.ReadContent(data);
                return PdfCommandList.Read(document, content, SharpObjects.Dictionary(dictionary, "/Resources"));
            }
        }
    }
}
