/*
 * Fills a fish info panel with that fish's abilities. ShowParams reads a PsFishConfig and parses
 * each boost class name into a BoostType. It spawns one hidden icon per name under the matching
 * _abilities slot and passes the resulting types, in order, to the description widgets. HideParams
 * runs a timed fade coroutine, or skips it when the object is inactive, then destroys the spawned
 * icons and calls onComplete. Icons from one ShowParams are removed only by HideParams, so showing
 * twice without hiding leaves both sets in place.
 */
using Belvatix.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	class PsFishAbilities : MonoBehaviour
	{
		[SerializeField]
		private Transform[] _abilities = null;
		[SerializeField]
		private PsAbilkaMainMenu _abilkaPrefab = null;

		[SerializeField]
		private Text _name = null;
		[SerializeField]
		private PsAbilityDescription[] _abilityDescriptions;

		private int _nameId = 0;

		/// <summary>
		/// Icons spawned by SetUp, kept in config order. GetAbilkaBoostTypes reads their types from
		/// here, and DestroyOldAbilcas empties the list.
		/// </summary>
		private List<PsAbilkaMainMenu> _abilkasList = new List<PsAbilkaMainMenu>();

		/// <summary>
		/// Спрятать все способности и описания
		/// </summary>
		public void HideParams(PsFishConfig settings, float hideTime, Action<PsFishConfig, float> onComplete)
		{
			// Stops any running show or hide fade so two fades never run at once. An interrupted
			// hide never reaches its onComplete call.
			StopAllCoroutines();

			// A coroutine cannot start on an inactive object, so the inactive branch cleans up and
			// completes at once.
			if(gameObject.activeSelf)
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
		/// Показать все способности и описания
		/// </summary>
		public void ShowParams(PsFishConfig settings, float showTime)
		{
            SetUp(settings);

			if(gameObject.activeSelf)
			{
				StartCoroutine(CoShowParams(showTime));
			}
		}

		/// <summary>
		/// Возвращает бусттайпы
		/// </summary>
		public List<BoostType> GetAbilkaBoostTypes()
		{
			List<BoostType> result = new List<BoostType>();

			for(int i = 0; i < _abilkasList.Count; i++)
			{
				result.Add(_abilkasList[i].boostType);
			}

			return result;
		}

		public void SetFishName()
		{
            // Uses the stored _nameId, then refreshes the text of every description, so this also
            // serves as the language refresh entry point.
            _name.text = PsLocalization.sharedInstance["fish_name_" + _nameId];
            ChangeLanguage();
		}

		private IEnumerator CoHideParams(PsFishConfig settings, float hideTime, Action<PsFishConfig, float> onComplete)
		{
			List<Graphic> hideList = GetHideList();

			float t = 0f;

			// t goes from 0 to 1 over hideTime seconds; a zero or negative hideTime jumps straight
			// to 1, ending the loop after one frame. Example: hideTime 0.5 at 60 fps adds about
			// 0.033 per frame, which is about 30 frames.
			while (t < 1f)
			{
				if (hideTime > 0)
					t += Time.deltaTime / hideTime;
				else
					t = 1f;

				if (t > 1f)
					t = 1f;

				SetAlpha(hideList, 1f - t);

				yield return null;
			}

			// Cleanup and the callback run only after the fade reaches full transparency.
			DestroyOldAbilcas();
			onComplete(settings, hideTime);
		}

		private void DestroyOldAbilcas()
		{
			for (int i = 0; i < _abilkasList.Count; ++i)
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

		private IEnumerator CoShowParams(float showTime)
		{
			List<Graphic> hideList = GetHideList();

			float t = 0f;

			while (t < 1f)
			{
				if (showTime > 0)
					t += Time.deltaTime / showTime;
				else
					t = 1f;

				if (t > 1f)
					t = 1f;

				SetAlpha(hideList, t);

				yield return null;
			}
		}

		/// <summary>
		/// Инициализация данными на основе ассоциации классов
		/// </summary>
		private void SetUp(PsFishConfig settings)
		{
			_nameId = settings.id;

			SetFishName();
			_name.text = PsLocalization.sharedInstance["fish_name_" + settings.id];

			// Name index i also selects the parent _abilities[i], so the config must not list more
			// names than there are slots.
			for (int i = 0; i < settings.boostClassNames.Count; i++)
			{
				string boostTypeName = settings.boostClassNames[i];
				// Names that are not members of BoostType fall back to AnyBoost, which the switch
				// below logs.
				bool isBoost = Enum.IsDefined(typeof(BoostType), boostTypeName);

				BoostType boostType = BoostType.AnyBoost;

				if(isBoost)
				{
					boostType = (BoostType)Enum.Parse(typeof(BoostType), boostTypeName);
				}

				PsAbilkaMainMenu abilka = Instantiate(_abilkaPrefab.gameObject).GetComponent<PsAbilkaMainMenu>();
				abilka.transform.SetParent(_abilities[i]);
				abilka.transform.localPosition = Vector3.zero;
				abilka.transform.localScale = Vector3.one;
				abilka.Init(boostType);
				// Icons start inactive, and nothing in this class activates them.
				abilka.gameObject.SetActive(false);

				_abilkasList.Add(abilka);

				switch (boostType)
				{
					case BoostType.CShipBoostAccelerator:
						break;
					case BoostType.CShipBoostFastGlue:
						break;
					case BoostType.CShipBoostInvisibility:
						break;
					case BoostType.CShipBoostMagnetism:
						break;
					case BoostType.AnyBoost:
						Debug.Log("Not defined boost type " + boostTypeName);
						break;
				}
			}

			List<BoostType> boostTypes = GetAbilkaBoostTypes();

			// Every description is cleared first, and slots past the number of boost types stay
			// empty. For example, three descriptions and two types leave the third one blank.
			for (int i = 0; i < _abilityDescriptions.Length; i++)
			{
				_abilityDescriptions[i].EmptySlot();

				if(i < _abilityDescriptions.Length && i< boostTypes.Count)
				{
					_abilityDescriptions[i].Init(_abilkaPrefab, boostTypes[i]);
				}
			}
		}

		private void ChangeLanguage()
		{
			for (int i = 0; i < _abilityDescriptions.Length; i++)
			{
				_abilityDescriptions[i].ChangeLanguage();
			}
		}
	}
}
