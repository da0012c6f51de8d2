/*
 * Provides editor-wide services through one static instance set by SetInstance: the main form, a
 * per-user registry key, the translator and its package, and a link to a remote TlxService. The
 * constructor starts a thread that reads the service switch and URL from the registry every 500 ms
 * and probes the service with GetVersion until it answers. Dispose sets a flag that ends that
 * loop. Row lookups run over the translator's package, and the lookup by native text uses a cached
 * hashtable that must be invalidated after ClassifiedTexts changes. Two font helpers convert
 * between Font objects and strings such as "Arial;10.5pt;style=Bold".
 */
using System;
using System.Collections;
using de.dordato.util;
using de.dordato.tl;
using TlxEdit.pritevel_de;

namespace TlxEdit
{
    public class LocalServices : IDisposable
    {
        public static LocalServices Instance
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return _Instance; }
        }

        /// <summary>
        /// A second call throws ApplicationException, so the instance can be set only once. Until
        /// it is set, Instance returns null.
        /// </summary>
        static public void SetInstance(LocalServices instance)
        {
            if (_Instance != null)
                throw new System.ApplicationException("LocalServices.SetInstance must be called only once.");
            _Instance = instance;
        }

        private FormMain _FormMain;

        private bool bDisposed = false;

        /// <summary>
        /// CreateSubKey opens the key, creating it if absent, when the object is constructed. The
        /// polling thread and callers share it through RegistryKeyTlxEditUser.
        /// </summary>
        private Microsoft.Win32.RegistryKey _RegistryKeyTlxEditUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Pritevel\TlxEdit");

        private TlxTranslator  _TlxTranslator      = new TlxTranslator();
        private System.Threading.Thread searchForTlxServiceThread = null;
        private TlxService     _TlxService         = null;
        /// <summary>
        /// Set to true by the polling thread after a successful probe and cleared by
        /// InvalidateTlxService. While it is true, the thread stops probing.
        /// </summary>
        private bool           bTlxServiceFound    = false;
        private Hashtable      htClassifiedTextsByNative  = new Hashtable();
        /// <summary>
        /// Starts as true so the first native lookup builds the hashtable.
        /// </summary>
        private bool           bClassifiedTextsByNativeDirty      = true;
        private bool           bTlxPackageDirty   = false;

        public LocalServices( FormMain formMain )
        {
            _FormMain = formMain;
            // The thread is not marked as background, so it keeps running, and keeps the process
            // alive, until Dispose sets bDisposed.
            searchForTlxServiceThread = new System.Threading.Thread( new System.Threading.ThreadStart( SearchForTlxService ) );
            searchForTlxServiceThread.Start();
        }

	    public void Dispose()
        {
            // Only the flag is set. The polling thread notices it within about 500 ms, leaves its
            // loop and disposes _TlxService.
            bDisposed = true;
        }

        public FormMain FormMain
        {
            get { return _FormMain; }
        }

        public Microsoft.Win32.RegistryKey RegistryKeyTlxEditUser
        {
            get
            {
                return _RegistryKeyTlxEditUser;
            }
        }

        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public string Translate(string sNativeText)
        {
            return sNativeText;
        }

        public TlxTranslator TlxTranslator
        {
            get { return _TlxTranslator; }
        }

       private void SearchForTlxService()
        {
            // Created on the polling thread, so _TlxService stays null until this line runs.
            // InvalidateTlxService checks for that null.
            _TlxService = new TlxService();

            while (!bDisposed)
            {
                if (!bTlxServiceFound)
                {
                    string sTlxServiceURL = (string)RegistryKeyTlxEditUser.GetValue("TlxServiceUrl", "");
                    // This reads the registry through this instance: the thread starts in the
                    // constructor, before SetInstance can be called. A UseTlxService value that
                    // is not "True" or "False" makes bool.Parse throw here, outside the try block.
                    if ((bool.Parse((string)RegistryKeyTlxEditUser.GetValue("UseTlxService", bool.FalseString))) &&
                        (sTlxServiceURL != ""))
                    {
                        try
                        {
                            // Only a GetVersion call that returns marks the service as found. Any
                            // exception leaves the flag false, so the next pass, 500 ms later,
                            // tries again with the URL read anew from the registry.
                            _TlxService.Url = sTlxServiceURL;
                            _TlxService.GetVersion();
                            bTlxServiceFound = true;
                        }
                        catch
                        {
                        }
                    }
                }

                // The loop keeps sleeping and checking bDisposed even after the service is found,
                // so a later InvalidateTlxService restarts the probing.
                System.Threading.Thread.Sleep(500);
            }

            _TlxService.Dispose();
        }

        // Warning: This may return null!!!
        public TlxService TlxService
        {
            get
            {
                // Returns null until a probe has succeeded and again after InvalidateTlxService,
                // until the next successful probe.
                if (bTlxServiceFound)
                    return _TlxService;
                else
                    return null;
            }
        }

        /// <summary>
        /// Clearing the flag makes the getter return null and sends the polling thread back to
        /// probing.
        /// </summary>
        public void InvalidateTlxService()
        {
            if (_TlxService != null)
            {
                bTlxServiceFound = false;
            }
        }

        // return Row of classified text from Native (by hashtable)
        public TlxPackage.ClassifiedTextsRow GetClassifiedTextsRowFromNative(string sNative)
        {
            // The table is rebuilt from every row only while the flag is set. Edits to Native
            // values in ClassifiedTexts or TlSems also leave stale keys until
            // InvalidateClassifiedTextsByNative is called.
            if (bClassifiedTextsByNativeDirty)
            {
                htClassifiedTextsByNative.Clear();

                foreach (TlxPackage.ClassifiedTextsRow drCT in TlxTranslator.TlxPackage.ClassifiedTexts.Rows)
                {
                    TlxPackage.TlSemsRow dr = drCT.TlSemsRow;
                    // "TL-Native" if classified text has native locstr, else take default from TlSems
                    string sClassifiedTextNative = drCT.IsNativeNull() ? dr.Native : drCT.Native;
                    // When two classified texts resolve to the same native string, the later row
                    // in table order overwrites the earlier one, so the lookup returns the last
                    // one.
                    htClassifiedTextsByNative[sClassifiedTextNative] = drCT;
                }

                bClassifiedTextsByNativeDirty = false;
            }
            // A missing key gives null from the Hashtable indexer, and the cast passes that null
            // through.
            return (TlxPackage.ClassifiedTextsRow)htClassifiedTextsByNative[sNative];
        }

        // return Row of classified text from UID (linear search)
        public TlxPackage.ClassifiedTextsRow GetClassifiedTextsRowFromUID(string sUID)
        {
            // Matches on the row's TlSem_UID foreign key and returns the first hit, or null after
            // a full scan.
            foreach (TlxPackage.ClassifiedTextsRow drCT in TlxTranslator.TlxPackage.ClassifiedTexts.Rows)
            {
                if (drCT.TlSem_UID == sUID)
                    return drCT;
            }
            return null;
        }

        // return Row of TlSem from UID (linear search)
        public TlxPackage.TlSemsRow GetTlSemsRowFromUID(string sUID)
        {
            foreach (TlxPackage.TlSemsRow dr in TlxTranslator.TlxPackage.TlSems.Rows)
            {
                if (dr.UID == sUID)
                    return dr;
            }
            return null;
        }

        // return Row of TlText from TlSem Row and Locale
        public TlxPackage.TlTextsRow GetTlTextsRow(TlxPackage.TlSemsRow drTlSem, string sLocale)
        {
            // Walks only the children reached through the "TlSemsTlTexts" relation and returns the
            // first one whose Locale matches exactly, or null.
            System.Data.DataRow[] drsTlTexts = drTlSem.GetChildRows("TlSemsTlTexts");
            foreach (TlxPackage.TlTextsRow dr in drsTlTexts)
            {
                if (dr.Locale == sLocale)
                {
                    return dr;
                }
            }
            return null;
        }

        // Invalidates hashtable
        // Should be called by everyone who deletes or inserts rows to/from ClassifiedTexts
        public void InvalidateClassifiedTextsByNative()
        {
            bClassifiedTextsByNativeDirty = true;
        }

        // TLX changed
        public void InvalidateTlxPackage()
        {
            // A plain flag: callers set it after an edit and clear it through ValidateTlxPackage
            // after a save.
            bTlxPackageDirty = true;
        }

        // TLX saved
        public void ValidateTlxPackage()
        {
            bTlxPackageDirty = false;
        }

        public bool IsTlxPackageDirty()
        {
            return bTlxPackageDirty;
        }

        /// <summary>
        /// Returns null when the string has fewer than two ';'-separated parts. For example,
        /// "Arial;10,5pt;style=Bold" gives the size string "10,5", which becomes "10.5" and then
        /// 10.5f, and the lowercased style "bold" gives FontStyle.Bold. A size that is not a number
        /// makes float.Parse throw.
        /// </summary>
        public System.Drawing.Font GetFontFromString( string fontString )
        {
            System.Drawing.Font font = null;

            string[] fontArgs = de.dordato.util.Parsing.getStringsFromTokenString( fontString, ';' );
            if ( fontArgs.Length > 1 )
            {
                string fontPointString = fontArgs[1].Trim();
                // The "pt" suffix is optional. Replacing ',' with '.' lets sizes written with a
                // decimal comma parse under the invariant culture.
                if ( fontPointString.EndsWith( "pt" ) )
                {
                    fontPointString    = fontPointString.Substring( 0, fontPointString.Length - 2 );
                }
                fontPointString    = fontPointString.Replace( ',', '.' );
                float fontPoint    = float.Parse( fontPointString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture );
                if ( fontArgs.Length > 2 )
                {
                    // The third part is lowercased before parsing, so style names match in any
                    // case.
                    de.dordato.util.NameValueList nameValues = new NameValueList( fontArgs[2].ToLower() );
                    string styleString = nameValues["style"];
                    if ( styleString != null )
                    {
                        System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
                        // Substring checks accept any order and separator. "bold,italic" sets both
                        // flags, and an empty style value leaves the font Regular.
                        if ( styleString.IndexOf( "bold" ) >= 0 )
                        {
                            fontStyle |= System.Drawing.FontStyle.Bold;
                        }
                        if ( styleString.IndexOf( "italic" ) >= 0 )
                        {
                            fontStyle |= System.Drawing.FontStyle.Italic;
                        }
                        if ( styleString.IndexOf( "underline" ) >= 0 )
                        {
                            fontStyle |= System.Drawing.FontStyle.Underline;
                        }
                        if ( styleString.IndexOf( "strikeout" ) >= 0 )
                        {
                            fontStyle |= System.Drawing.FontStyle.Strikeout;
                        }
                        font = new System.Drawing.Font( fontArgs[0], fontPoint, fontStyle );
                    }
                }
                // Reached when there is no third part or it has no style entry. The font is then
                // built with its default style.
                if ( font == null )
                {
                    font = new System.Drawing.Font( fontArgs[0], fontPoint );
                }
            }

            return font;
        }

        public string GetStringFromFont( System.Drawing.Font font )
        {
            // The invariant format keeps the decimal point independent of the user's locale. For
            // example, Arial 10.5 bold italic gives "Arial;10.5pt;style=Bold,Italic", the form
            // GetFontFromString reads.
            string fontString = font.FontFamily.Name + ";" + font.SizeInPoints.ToString( System.Globalization.NumberFormatInfo.InvariantInfo ) + "pt;style=";

            if ( font.Bold )
            {
                fontString += "Bold,";
            }
            if ( font.Italic )
            {
                fontString += "Italic,";
            }
            if ( font.Underline )
            {
                fontString += "Underline,";
            }
            if ( font.Strikeout )
            {
                fontString += "Strikeout,";
            }
            // Only the trailing comma is trimmed. A font with no styles keeps an empty style, as
            // in "Arial;10.5pt;style=".
            if ( fontString.EndsWith( "," ) )
            {
                fontString = fontString.Substring( 0, fontString.Length - 1 );
            }

            return fontString;
        }

        /// <summary>
        /// Backing field for Instance. It stays null until SetInstance is called.
        /// </summary>
        static private LocalServices _Instance = null;
    }
}
