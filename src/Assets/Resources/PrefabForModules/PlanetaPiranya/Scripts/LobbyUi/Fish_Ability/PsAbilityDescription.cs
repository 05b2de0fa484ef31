/*
 * Shows one ability slot. Init clones the icon prefab under _abilkaParent at _iconScale, records
 * the boost type and fills in the localized description. EmptySlot destroys that clone and blanks
 * the text. ChangeLanguage re-reads the localized string, but leaves a slot blank once it has been
 * emptied.
 */
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	class PsAbilityDescription : MonoBehaviour
	{
		[SerializeField]
		private Transform _abilkaParent = null;

		[SerializeField]
		private Text _description = null;

		[SerializeField]
		private Vector3 _iconScale = new Vector3(0.8f, 0.8f, 1f);

		private PsAbilkaMainMenu _abilka = null;
		private BoostType _boostType = BoostType.AnyBoost;
		private bool _isEmpty = false;

		/// <summary>
		/// Установить данные способности. 
		/// </summary>
		public void Init(PsAbilkaMainMenu abilkaPrefab, BoostType boostType)
		{
			// обновляем иконку
			_abilka = Object.Instantiate(abilkaPrefab.gameObject).GetComponent<PsAbilkaMainMenu>();
			_abilka.transform.SetParent(_abilkaParent);
			_abilka.transform.localPosition = Vector3.zero;
			_abilka.transform.localScale = _iconScale;
			_abilka.Init(boostType);

			_boostType = boostType;

			_isEmpty = false;

			ChangeLanguage();
		}

		/// <summary>
		/// Пустой слот
		/// </summary>
		public void EmptySlot()
		{
			_isEmpty = true;

			if (_abilka != null)
			{
				Object.Destroy(_abilka.gameObject);
			}

			_description.text = string.Empty;
		}

		public void ChangeLanguage()
		{
			if(!_isEmpty)
			{
				// обновляем текст
				_description.text = Belvatix.Global.SpScriptSingleton<PsLocalization>.sharedInstance["fish_info_ability_description_" + _boostType];
			}
		}
	}
}
