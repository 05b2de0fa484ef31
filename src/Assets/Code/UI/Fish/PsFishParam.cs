/*
 * Shows a fish's starting stats on three sliders, its localized name, and one ability widget per
 * boost class name from a PsFishConfig. HideParams and ShowParams run timed 0-to-1 progress
 * coroutines when the object is active. Hiding also destroys the ability widgets and then calls
 * back with the same config and time, which lets a caller chain into ShowParams. SetUp appends
 * widgets to _abilkasList, so showing a new fish expects the previous widgets to have been
 * destroyed through HideParams first.
 */
using System.Collections;
using System.Collections.Generic;
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ValbeZo
{
    class PsFishParam : MonoBehaviour
    {
        [SerializeField] private Transform[] _abilities;
        [SerializeField] private PsAbilkaMainMenu _abilkaPrefab;
        [SerializeField] private Slider _startMassSlider;
        [SerializeField] private Slider _baseSpeedSlider;
        [SerializeField] private Slider _gluingSpeedSlider;
        [SerializeField] private Text _name;
        [SerializeField] private Text _rarityType;
        [SerializeField] private Color[] _rarityColors;

        private int _nameId = 0;

        public PsAbilkaMainMenu abilkaPrefab { get { return _abilkaPrefab; } }
        /// <summary>
        /// Widgets created by SetUp, in creation order; they are emptied only by DestroyOldAbilcas.
        /// </summary>
        private List<PsAbilkaMainMenu> _abilkasList = new List<PsAbilkaMainMenu>();

        /// <summary>
        /// Stops any running show or hide first. An inactive object cannot run coroutines, so in
        /// that case the widgets are destroyed and onComplete is called before this method returns.
        /// </summary>
        public void HideParams(PsFishConfig settings, float hideTime, Action<PsFishConfig, float> onComplete)
        {
            StopAllCoroutines();
            if (gameObject.activeSelf == true)
            {
                StartCoroutine(CoHideParams(settings, hideTime, onComplete));
            }
            else
            {
                DestroyOldAbilcas();
                onComplete(settings, hideTime);
            }
        }

        /// <summary>
        /// SetUp runs even when the object is inactive, so the data is current when it is shown;
        /// only the timed coroutine needs the object active.
        /// </summary>
        public void ShowParams(PsFishConfig settings, float showTime)
        {
            SetUp(settings);
            if (gameObject.activeSelf == true)
            {
                StartCoroutine(CoShowParams(showTime));
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching _abilkasList.
        /// </summary>
        public List<BoostType> GetAbilkaBoostTypes()
        {
            var boostTypesList = new List<BoostType>();
            for (int i = 0; i < _abilkasList.Count; i++)
            {
                boostTypesList.Add(_abilkasList[i].boostType);
            }
            return boostTypesList;
        }

        /// <summary>
        /// Public, so the name can be reloaded from localization for the last shown id without
        /// rebuilding the rest.
        /// </summary>
        public void SetFishName()
        {
            _name.text = SpScriptSingleton<PsLocalization>.sharedInstance["fish_name_" + _nameId];
        }

        /// <summary>
        /// Progress t grows by deltaTime / hideTime each frame and is clamped to 1. A hideTime of
        /// 0.5 at 60 frames per second takes about 30 frames, and zero or less ends after one
        /// frame. SetAlpha receives 1 - t; after the loop the widgets are destroyed and onComplete
        /// runs.
        /// </summary>
        private IEnumerator CoHideParams(PsFishConfig settings, float hideTime, Action<PsFishConfig, float> onComplete)
        {
            List<Graphic> hideList = GetHideList();

            float t = 0.0f;
            while (t < 1.0f)
            {
                if (hideTime > 0.0f)
                    t += Time.deltaTime / hideTime;
                else
                    t = 1.0f;

                if (t > 1.0f)
                    t = 1.0f;

                SetAlpha(hideList, 1.0f - t);
                yield return null;
            }
            DestroyOldAbilcas();
            onComplete(settings, hideTime);
        }

        private void DestroyOldAbilcas()
        {
            for (int i = 0; i < _abilkasList.Count; i++)
            {
                Destroy(_abilkasList[i].gameObject);
            }
            _abilkasList.Clear();
        }

        private List<Graphic> GetHideList()
        {
            return null;
        }

        private void SetAlpha(List<Graphic> graphicsList, float alpha)
        {
        }

        /// <summary>
        /// Same timing as CoHideParams, but SetAlpha receives t itself, rising from 0 to 1.
        /// </summary>
        private IEnumerator CoShowParams(float showTime)
        {
            List<Graphic> hideList = GetHideList();

            float t = 0f;
            while (t < 1.0f)
            {
                if (showTime > 0.0f)
                    t += Time.deltaTime / showTime;
                else
                    t = 1.0f;

                if (t > 1.0f)
                    t = 1.0f;

                SetAlpha(hideList, t);
                yield return null;
            }
        }

        /// <summary>
        /// Ability i is parented to _abilities[i], so there must be at least as many slots as boost
        /// names.
        /// </summary>
        private void SetUp(PsFishConfig settings)
        {
            _startMassSlider.value = settings.initialMass;
            _baseSpeedSlider.value = settings.initialSpeed;
            _gluingSpeedSlider.value = settings.initialGlueSpeed;

            _nameId = settings.id;
            SetFishName();

            for (int i = 0; i < settings.boostClassNames.Count; i++)
            {
                var boostClassName = settings.boostClassNames[i];
                // Enum.IsDefined with a string matches exact, case-sensitive member names;
                // anything else stays AnyBoost and is logged below. A name of AnyBoost itself also
                // reaches the log case.
                bool isDefinedBoostType = Enum.IsDefined(typeof(BoostType), boostClassName);
                BoostType boostTypeCurrent = BoostType.AnyBoost;
                if (isDefinedBoostType)
                {
                    boostTypeCurrent = (BoostType)Enum.Parse(typeof(BoostType), boostClassName);
                }
                var abilka = Instantiate(_abilkaPrefab.gameObject).GetComponent<PsAbilkaMainMenu>();
                abilka.transform.SetParent(_abilities[i]);
                abilka.transform.localPosition = Vector3.zero;
                abilka.transform.localScale = Vector3.one;
                abilka.Init(boostTypeCurrent);
                _abilkasList.Add(abilka);
                // Only AnyBoost has an action here, the debug log; the named boost cases do
                // nothing.
                switch (boostTypeCurrent)
                {
                    case BoostType.CShipBoostAccelerator:
                        {
                            break;
                        }

                    case BoostType.CShipBoostFastGlue:
                        {
                            break;
                        }

                    case BoostType.CShipBoostInvisibility:
                        {
                            break;
                        }

                    case BoostType.CShipBoostMagnetism:
                        {
                            break;
                        }
                    case BoostType.AnyBoost:
                        {
                            Debug.Log("Not defined boost type " + boostClassName);
                            break;
                        }
                }
            }
        }
    }
}
