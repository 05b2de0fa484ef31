/*
 * Shows details for one fish. Init places a clone of the given hangar element in the bubble, fills
 * the parameter panel from the config, and hands each ability boost type to a description slot.
 * Back and Play both pop this screen. Play then calls the main menu's play handler, so Init must
 * run first to set _mainMenu.
 */
using Belvatix.Debug;
using Belvatix.Global;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	internal class PsScreenFishInfo : PsUiScreen
	{
		[SerializeField]
		private PsFishParam _fishParams;

		[SerializeField]
		private Transform _fishBubbleParent;

		[SerializeField]
		private PsAbilityDescription[] _abilityDescriptions;

		[SerializeField]
		private Text _playButtonText;

		private PsScreenMainMenu _mainMenu;

		public override PsUiScreen.Type type => PsUiScreen.Type.FishInfo;

		public void Init(PsScreenMainMenu mainMenu, PsAngarElement angarElement, PsFishConfig settings)
		{
			_mainMenu = mainMenu;
			_playButtonText.text = _mainMenu.playButtonText;
			// The clone is reparented, then given unit scale and zero local position, so it sits
			// centred in the bubble whatever its source transform was.
			PsAngarElement angarCopy = UnityEngine.Object.Instantiate(angarElement.gameObject).GetComponent<PsAngarElement>();
			angarCopy.transform.SetParent(_fishBubbleParent);
			angarCopy.transform.localScale = UnityEngine.Vector3.one;
			angarCopy.transform.localPosition = UnityEngine.Vector3.zero;
			_fishParams.ShowParams(settings, 0f);
			System.Collections.Generic.List<BoostType> abilkaBoostTypes = _fishParams.GetAbilkaBoostTypes();
			for (int i = 0; i < abilkaBoostTypes.Count; i++)
			{
				// Boost types beyond the number of description slots are skipped. For example, 4
				// types with 3 slots shows only the first three.
				if (i < _abilityDescriptions.Length)
				{
					_abilityDescriptions[i].Init(_fishParams.abilkaPrefab, abilkaBoostTypes[i]);
				}
			}
		}

		protected override void DoPressBackBtn()
		{
			SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
		}

		public void OnBtnClickPlay()
		{
			SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
			// This runs after PopScreen, so the main menu's play flow starts with this screen
			// already off the stack.
			_mainMenu.OnBtnClickPlay();
		}
	}
}
