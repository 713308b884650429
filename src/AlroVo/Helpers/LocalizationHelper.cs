/*
 * Looks up translated interface strings and sets the thread culture from the saved UILanguage
 * setting. _strings holds one table of texts per language code. GetString and the two Translate
 * methods read the setting on every call and look up the text by key, returning the caller's
 * fallback when anything is missing. Localize and GetCulture turn the same setting into a
 * CultureInfo, with en-US as the default. English has no table, so it is served entirely by
 * fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using AlroVo.Properties;

namespace AlroVo.Helpers
{
    internal static class LocalizationHelper
    {
        /// <summary>
        /// Outer keys are language codes matched without regard to case, so a setting of "de" finds
        /// the "DE" table. Inner keys are matched exactly, so "main_open" will not find
        /// "Main_Open". A key that is missing from one language simply falls back for that language
        /// alone.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            ["DE"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Options_Title"] = "Optionen",
                ["Options_LanguageLabel"] = "Sprache:",
                ["Options_Save"] = "Speichern",
                ["Options_Cancel"] = "Abbrechen",
                ["Options_LanguageRestartTitle"] = "Neustart erforderlich",
                ["Options_LanguageRestartPrompt"] = "Die Sprachänderung wird nach einem Neustart wirksam.\nJetzt neu starten?",
                ["Main_Tab_Merge"] = "PDF zusammenführen",
                ["Main_Tab_Help"] = "Hilfe",
                ["Main_Group_Help"] = "Hilfe",
                ["Main_DocumentView"] = "Dokumentansicht",
                ["Main_PagePreview"] = "Seitenvorschau",
                ["Main_DragDropHint"] = "Dateien hinzufügen oder per Drag && Drop in die Ansicht ziehen",
                ["Main_Open"] = "Öffnen",
                ["Main_RemovePages"] = "Seiten entfernen",
                ["Main_Copy"] = "Kopieren",
                ["Main_Cut"] = "Ausschneiden",
                ["Main_Paste"] = "Einfügen",
                ["Main_Undo"] = "Rückgängig",
                ["Main_Preview"] = "Vorschau",
                ["Main_Save"] = "Speichern",
                ["Main_SaveAs"] = "Speichern unter",
                ["Main_SaveAsEllipsis"] = "Speichern unter...",
                ["Main_About"] = "Über",
                ["Main_ProgramOptions"] = "Programmoptionen",
                ["Main_Expand"] = "Erweitern",
                ["Main_Collapse"] = "Einklappen",
                ["Main_ToolbarStyle"] = "Symbolleistenstil",
                ["Main_Rotate"] = "Drehen",
                ["Main_RotateRight"] = "Nach rechts drehen",
                ["Main_RotateLeft"] = "Nach links drehen",
                ["Main_Remove"] = "Entfernen"
            },
            ["ES"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Options_Title"] = "Opciones",
                ["Options_LanguageLabel"] = "Idioma:",
                ["Options_Save"] = "Guardar",
                ["Options_Cancel"] = "Cancelar",
                ["Options_LanguageRestartTitle"] = "Se requiere reinicio",
                ["Options_LanguageRestartPrompt"] = "El cambio de idioma se aplicará después de reiniciar.\n¿Reiniciar ahora?",
                ["Main_Tab_Merge"] = "Unir PDF",
                ["Main_Tab_Help"] = "Ayuda",
                ["Main_Group_Help"] = "Ayuda",
                ["Main_DocumentView"] = "Vista de documentos",
                ["Main_PagePreview"] = "Vista previa",
                ["Main_DragDropHint"] = "añada o arrastre archivos a la vista",
                ["Main_Open"] = "Abrir",
                ["Main_RemovePages"] = "Eliminar páginas",
                ["Main_Copy"] = "Copiar",
                ["Main_Cut"] = "Cortar",
                ["Main_Paste"] = "Pegar",
                ["Main_Undo"] = "Deshacer",
                ["Main_Preview"] = "Vista previa",
                ["Main_Save"] = "Guardar",
                ["Main_SaveAs"] = "Guardar como",
                ["Main_SaveAsEllipsis"] = "Guardar como...",
                ["Main_About"] = "Acerca de",
                ["Main_ProgramOptions"] = "Opciones del programa",
                ["Main_Expand"] = "Expandir",
                ["Main_Collapse"] = "Contraer",
                ["Main_ToolbarStyle"] = "Estilo de barra de herramientas",
                ["Main_Rotate"] = "Girar",
                ["Main_RotateRight"] = "Girar a la derecha",
                ["Main_RotateLeft"] = "Girar a la izquierda",
                ["Main_Remove"] = "Eliminar"
            },
            ["FR"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Options_Title"] = "Options",
                ["Options_LanguageLabel"] = "Langue :",
                ["Options_Save"] = "Enregistrer",
                ["Options_Cancel"] = "Annuler",
                ["Options_LanguageRestartTitle"] = "Redémarrage requis",
                ["Options_LanguageRestartPrompt"] = "Le changement de langue prendra effet après redémarrage.\nRedémarrer maintenant ?",
                ["Main_Tab_Merge"] = "Fusion PDF",
                ["Main_Tab_Help"] = "Aide",
                ["Main_Group_Help"] = "Aide",
                ["Main_DocumentView"] = "Vue des documents",
                ["Main_PagePreview"] = "Aperçu de page",
                ["Main_DragDropHint"] = "ajouter ou glisser-déposer des fichiers dans la vue",
                ["Main_Open"] = "Ouvrir",
                ["Main_RemovePages"] = "Supprimer des pages",
                ["Main_Copy"] = "Copier",
                ["Main_Cut"] = "Couper",
                ["Main_Paste"] = "Coller",
                ["Main_Undo"] = "Annuler",
                ["Main_Preview"] = "Aperçu",
                ["Main_Save"] = "Enregistrer",
                ["Main_SaveAs"] = "Enregistrer sous",
                ["Main_SaveAsEllipsis"] = "Enregistrer sous...",
                ["Main_About"] = "À propos",
                ["Main_ProgramOptions"] = "Options du programme",
                ["Main_Expand"] = "Développer",
                ["Main_Collapse"] = "Réduire",
                ["Main_ToolbarStyle"] = "Style de la barre d’outils",
                ["Main_Rotate"] = "Rotation",
                ["Main_RotateRight"] = "Tourner à droite",
                ["Main_RotateLeft"] = "Tourner à gauche",
                ["Main_Remove"] = "Supprimer"
            },
            ["DK"] = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["Options_Title"] = "Indstillinger",
                ["Options_LanguageLabel"] = "Sprog:",
                ["Options_Save"] = "Gem",
                ["Options_Cancel"] = "Annuller",
                ["Options_LanguageRestartTitle"] = "Genstart påkrævet",
                ["Options_LanguageRestartPrompt"] = "Sprogændringen træder i kraft efter genstart.\nGenstart nu?",
                ["Main_Tab_Merge"] = "PDF-flet",
                ["Main_Tab_Help"] = "Hjælp",
                ["Main_Group_Help"] = "Hjælp",
                ["Main_DocumentView"] = "Dokumentvisning",
                ["Main_PagePreview"] = "Sidevisning",
                ["Main_DragDropHint"] = "tilføj eller træk og slip filer til visningen",
                ["Main_Open"] = "Åbn",
                ["Main_RemovePages"] = "Fjern sider",
                ["Main_Copy"] = "Kopiér",
                ["Main_Cut"] = "Klip",
                ["Main_Paste"] = "Sæt ind",
                ["Main_Undo"] = "Fortryd",
                ["Main_Preview"] = "Forhåndsvisning",
                ["Main_Save"] = "Gem",
                ["Main_SaveAs"] = "Gem som",
                ["Main_SaveAsEllipsis"] = "Gem som...",
                ["Main_About"] = "Om",
                ["Main_ProgramOptions"] = "Programindstillinger",
                ["Main_Expand"] = "Udvid",
                ["Main_Collapse"] = "Skjul",
                ["Main_ToolbarStyle"] = "Værktøjslinje",
                ["Main_Rotate"] = "Roter",
                ["Main_RotateRight"] = "Roter højre",
                ["Main_RotateLeft"] = "Roter venstre",
                ["Main_Remove"] = "Fjern"
            }
        };

        /// <summary>
        /// Sets both the UI culture and the formatting culture of the calling thread from the
        /// setting. The control argument is not read. Any failure is swallowed, and the thread then
        /// keeps its previous cultures.
        /// </summary>
        public static void Localize(Control control)
        {
            try
            {
                var culture = GetCulture(Settings.Default.UILanguage);
                Thread.CurrentThread.CurrentUICulture = culture;
                // CurrentCulture also changes how numbers and dates are formatted and parsed on
                // this thread. For example, "DE" makes the decimal separator a comma.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            catch { }
        }

        /// <summary>
        /// Returns the translation of key for the current UILanguage setting, or fallback. The
        /// fallback is used when the key is null or empty, when the setting is blank, when no table
        /// exists for the language, when the key is absent, or when the stored value is empty. For
        /// example, GetString("Main_Open", "Open") gives "Ouvrir" for "fr" and "Open" for "EN".
        /// </summary>
        public static string GetString(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key)) return fallback;
            try
            {
                string lang = Settings.Default.UILanguage;
                // The setting is used as it stands, without trimming. A value such as " fr"
                // therefore misses every table here, even though GetCulture trims it and accepts
                // it.
                if (string.IsNullOrWhiteSpace(lang)) return fallback;

                Dictionary<string, string> map;
                // The null check guards against a language entry whose table is null. Such an
                // entry is treated the same as a missing language.
                if (_strings.TryGetValue(lang, out map) && map != null)
                {
                    string val;
                    // An empty translation counts as missing, so a blank entry can never hide the
                    // fallback text.
                    if (map.TryGetValue(key, out val) && !string.IsNullOrEmpty(val))
                    {
                        return val;
                    }
                }
            }
            catch { }

            return fallback;
        }

        /// <summary>
        /// GetString with the text as its own key and fallback.
        /// </summary>
        public static string TranslateText(string text)
        {
            // The shown tables use identifier keys such as "Main_Open", so the text comes back
            // unchanged unless it exactly equals one of those keys.
            return GetString(text, text);
        }

        /// <summary>
        /// The format is looked up like TranslateText, then filled in with args.
        /// </summary>
        public static string TranslateFormat(string format, params object[] args)
        {
            // A translated format must keep placeholders that the supplied args can fill.
            // string.Format throws FormatException when a placeholder index is equal to or greater
            // than args.Length. That exception is not caught here.
            return string.Format(GetString(format, format), args);
        }

        /// <summary>
        /// Maps a language code to a specific culture. For example, " fr " is trimmed and
        /// upper-cased to "FR", which gives fr-FR.
        /// </summary>
        private static CultureInfo GetCulture(string code)
        {
            // Null becomes an empty string, which falls through to the default case.
            switch ((code ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "DE": return CultureInfo.GetCultureInfo("de-DE");
                case "ES": return CultureInfo.GetCultureInfo("es-ES");
                case "FR": return CultureInfo.GetCultureInfo("fr-FR");
                case "DK": return CultureInfo.GetCultureInfo("da-DK");
                // Unknown codes, blanks and "EN" all give en-US.
                default: return CultureInfo.GetCultureInfo("en-US");
            }
        }
    }
}
