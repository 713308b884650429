// Stand-in for DevExpress: the document's output intents (/OutputIntents of the catalog) with their
// ICC profiles. The constructors are not public; the program reaches them by reflection.
using System.Collections.Generic;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfICCBasedColorSpace
    {
        internal PdfICCBasedColorSpace(int components, byte[] profile)
        {
            Components = components;
            Profile = profile;
        }

        /// <summary>/N of the profile stream.</summary>
        internal int Components { get; }

        internal byte[] Profile { get; }
    }

    public class PdfOutputIntent
    {
        internal PdfOutputIntent(string outputConditionIdentifier, PdfICCBasedColorSpace destOutputProfile)
        {
            OutputConditionIdentifier = outputConditionIdentifier;
            DestOutputProfile = destOutputProfile;
        }

        internal string OutputConditionIdentifier { get; }

        internal PdfICCBasedColorSpace DestOutputProfile { get; }

        /// <summary>The dictionary read from the file, written back as it is; null for a new intent.</summary>
        internal Sharp.PdfDictionary Source { get; private set; }

        internal static List<PdfOutputIntent> Read(Sharp.Advanced.PdfCatalog catalog)
        {
            List<PdfOutputIntent> intents = new List<PdfOutputIntent>();
            Sharp.PdfArray array = SharpObjects.Array(catalog, "/OutputIntents");
            if (array == null)
                return intents;
            foreach (Sharp.PdfItem item in array.Elements)
            {
                Sharp.PdfDictionary dictionary = SharpObjects.Resolve(item) as Sharp.PdfDictionary;
                if (dictionary == null)
                    continue;
                Sharp.PdfDictionary profile = SharpObjects.Dictionary(dictionary, "/DestOutputProfile");
                PdfICCBasedColorSpace colorSpace = profile == null ? null
                    : new PdfICCBasedColorSpace((int)SharpObjects.Number(profile.Elements["/N"], 3), SharpObjects.StreamData(profile));
                intents.Add(new PdfOutputIntent(SharpObjects.Text(dictionary, "/OutputConditionIdentifier"), colorSpace) { Source = dictionary });
            }
            return intents;
        }

        /// <summary>A new /OutputIntent dictionary (subtype GTS_PDFA1) with its profile as a compressed stream.</summary>
        internal Sharp.PdfDictionary Create(Sharp.PdfDocument document)
        {
            Sharp.PdfDictionary intent = new Sharp.PdfDictionary(document);
            intent.Elements.SetName("/Type", "/OutputIntent");
            intent.Elements.SetName("/S", "/GTS_PDFA1");
            if (OutputConditionIdentifier != null)
            {
                intent.Elements.SetString("/OutputConditionIdentifier", OutputConditionIdentifier);
                intent.Elements.SetString("/Info", OutputConditionIdentifier);
            }
            if (DestOutputProfile != null && DestOutputProfile.Profile != null)
            {
                Sharp.PdfDictionary profile = SharpObjects.CompressedStream(document, DestOutputProfile.Profile);
                profile.Elements.SetInteger("/N", DestOutputProfile.Components);
                intent.Elements.SetReference("/DestOutputProfile", profile);
            }
            document.Internals.AddObject(intent);
            return intent;
        }
    }
}
