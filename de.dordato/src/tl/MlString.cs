/*
 * Holds a native text whose "{0}", "{1}", ... slots are filled with nested MlString arguments,
 * translated only when the text is requested. Whether the text is translatable controls
 * translation for the whole argument tree.
 */
using System;
using System.Collections.Specialized;

using de.dordato.interfaces;

namespace de.dordato.tl {
    public class MlString {
        #region Variablen
        private string nativeText;
        /// <summary>
        /// Never null: the full constructor keeps this empty array when null is passed in.
        /// </summary>
        private MlString[] replacements = new MlString[0];
        private bool translatable = true;
        /// <summary>
        /// GetTranslatedText does not read these attributes.
        /// </summary>
        private NameValueCollection attributes = new NameValueCollection();
        #endregion

        /// <summary>
        /// Leaves nativeText null.
        /// </summary>
        public MlString() {}
        public MlString(string nativeText)
            : this(nativeText, new MlString[0], true)
        {}
        public MlString(string nativeText, bool translatable)
            : this(nativeText, new MlString[0], translatable)
        {}
        public MlString(string nativeText, MlString[] replacements)
            : this(nativeText, replacements, true)
        {}
        public MlString(string nativeText, MlString[] replacements, bool translatable) 
        {
            this.nativeText = nativeText;
            if(replacements != null) {
                this.replacements = replacements;
            }
            this.translatable = translatable;
        }
        public string NativeText 
        {
            get 
            {
                return nativeText;
            }
        }
        public bool Translatable 
        {
            get 
            {
                return this.translatable;
            }
        }
        public MlString[] Replacements 
        {
            get 
            {
                return this.replacements;
            }
        }
        public NameValueCollection Attributes 
        {
            get 
            {
                return this.attributes;
            }
        }

        /// <summary>
        /// A non-translatable string clears the service, and that null is also passed down to its
        /// arguments, so none of them are translated either. Arguments are rendered first and then
        /// put into their slots. Example: "{0} of {1}" with the arguments "3" and "5" gives "3 of
        /// 5".
        /// </summary>
        public virtual string GetTranslatedText(TranslateService translateService) 
        {
            if(!this.translatable) 
                translateService = null;
            string result = (translateService == null) ? this.nativeText : translateService.Translate(this.nativeText);
            string[] replacementSubstrings = new string[this.replacements.Length];
            for(int i = 0; i < replacementSubstrings.Length; i++) 
            {
                replacementSubstrings[i] = this.replacements[i].GetTranslatedText(translateService);
            }

            // If Replace throws, for example because the translated text is null, the text as
            // substituted so far is returned.
            try 
            {
                for(int i = 0; i < replacementSubstrings.Length; i++) {
                    result = result.Replace("{" + i.ToString() + "}", replacementSubstrings[i]);
                }
                return result;
            } catch(Exception) {
                return result;
            }
        }

        /// <summary>
        /// Returns the untranslated text with untranslated arguments filled in.
        /// </summary>
        public override string ToString() 
        {
            return GetTranslatedText(null);
        }
    }
}
