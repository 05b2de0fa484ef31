/*
 * Keeps a UI Text or TextMesh on the same GameObject showing the localized string for a key. At
 * Start it takes the component's current text as the key and applies the translation at once. It
 * then re-applies the translation on every on_change_language event until the object is destroyed.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Platform;

namespace ValbeZo
{
    using Belvatix.Debug;

    class PsLocalized : MonoBehaviour
    {
        string _key;
        Component _textComponent;

        void Start()
        {
            // A UI Text is preferred. TextMesh is tried only when there is no Text, and if neither
            // exists the key stays null and updates do nothing.
            _textComponent = GetComponent<Text>();
            if (_textComponent != null)
            {
                _key = ((Text)_textComponent).text;
            }
            else
            {
                _textComponent = GetComponent<TextMesh>();
                if (_textComponent != null)
                {
                    _key = ((TextMesh)_textComponent).text;
                }
            }
            OnSwitchLanguage(null);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_change_language", OnSwitchLanguage);
        }

        void OnDestroy()
        {
            if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_change_language", OnSwitchLanguage, true);
            }
        }

        /// <summary>
        /// Only stores the key. The displayed text changes at the next language-change event.
        /// </summary>
        public void SetKey(string key)
        {
            _key = key;
        }

        void OnSwitchLanguage(SpEventParam param)
        {
            // Keys missing from the table leave the current text as it is.
            if (_key != null && SpScriptSingleton<PsLocalization>.sharedInstance.Contains(_key))
            {
                var str = SpScriptSingleton<PsLocalization>.sharedInstance[_key];

                if (_textComponent is TextMesh)
                {
                    ((TextMesh)_textComponent).text = str;
                }
                if (_textComponent is Text)
                {
                    ((Text)_textComponent).text = str;
                }
            }

        }

    }

}
