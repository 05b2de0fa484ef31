/*
 * Loads a language's string table from an XML text asset in Resources and answers lookups by key.
 * DoLoad picks "ru" for Belarusian, Russian or Ukrainian system languages and "en" otherwise.
 * SetLanguage parses localization/<id> and sends on_change_language so views can refresh. A
 * missing key is returned unchanged from the indexer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Text = System.Text;
using Regex = System.Text.RegularExpressions.Regex;

namespace ValbeZo
{
    using Belvatix.Global;
    using Belvatix.Debug;

    class PsLocalization : SpScriptGlob<PsLocalization>
    {
        /// <summary>
        /// Replaced as a whole by each Load, and null until the first load, so lookups need a
        /// language to be set first.
        /// </summary>
        private Dictionary<string, string> strings;
        public string languageId { get; private set; }

        protected override void DoLoad()
        {
            // Reset to empty so that the equality check in SetLanguage does not skip the first
            // load.
            languageId = string.Empty;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Belarusian:
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
                    SetLanguage("ru");
                    break;

                default:
                    SetLanguage("en");
                    break;
            }
        }

        public void SetLanguage(string languageId)
        {
            // Asking for the current language again does nothing: no reload and no event.
            if (this.languageId != languageId)
            {
                var res = Resources.Load<TextAsset>("localization/" + languageId);
                Load(XmlReader.Create(new StringReader(res.text)));
                // The id is updated only after Load has returned.
                this.languageId = languageId;
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_change_language", false);
            }
        }

        public bool Contains(string s)
        {
            return strings.ContainsKey(s);
        }

        public string this[string s]
        {
            get
            {
                if (Contains(s))
                {
                    return strings[s];
                }

                return s;
            }
        }

        /// <summary>
        /// Reads to the first body element, then walks its children until body closes. Each
        /// trans-unit id attribute becomes the current key, and the text of a following target
        /// element becomes that key's value.
        /// </summary>
        public void Load(XmlReader reader)
        {
            strings = new Dictionary<string, string>();
            reader.ReadToFollowing("body");
            var key = string.Empty;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "body")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "trans-unit")
                    {
                        reader.MoveToAttribute("id");
                        key = reader.Value;
                    }
                    // The key carries over between elements, so a target belongs to the most
                    // recent trans-unit id seen.
                    if ((key != string.Empty) && (reader.Name == "target"))
                    {
                        // Moves onto the text node inside target. A literal backslash-n sequence
                        // in the text becomes a real newline.
                        reader.Read();
                        var str = reader.Value.Replace("\\n", "\n");
                        // The first value for a key is kept, and any duplicate is only logged.
                        if (strings.ContainsKey(key))
                        {
                            SpDebug.Log("localization", "Duplicate string `" + key + "`");
                        }
                        else
                        {
                            // Turns brace markup into rich-text tags, so "{b}Hi{/b}" becomes
                            // "<b>Hi</b>".
                            str = str.Replace('{', '<');// open tag for inline colour
                            str = str.Replace('}', '>');// close tag for inline colour
                            strings.Add(key, str);
                        }
                    }
                }
            };
        }
    }
}
