/*
 * Lets the player pick a server from a JSON list held in a text asset, and points the start-game
 * manager at the chosen address. Names and addresses go into two parallel lists filled in the same
 * loop, so one index picks both the labels and the address. Each selection locks the screen until
 * "on_get_entrypoint_complete" unlocks it. The proceed button then replaces this screen with the
 * session-start screen.
 */
namespace ValbeZo
{
	using System.Collections.Generic;
	using Belvatix.Global;
	using UnityEngine;
	using UnityEngine.UI;

	internal class PsScreenSelectServer : PsUiScreen
	{
		[SerializeField] private Text _selectedServerName;
		[SerializeField] private Text _selectedServerAddr;
		[SerializeField] private StyledComboBox _serverSelection;
		[SerializeField] private TextAsset _serverList;

		/// <summary>
		/// Parallel to _serverAddreses: entry i of both lists comes from the same JSON object in
		/// the "strings" array.
		/// </summary>
		private List<string> _serverNames = new List<string>();
		private List<string> _serverAddreses = new List<string>();

		public override Type type
		{
			get { return Type.SelectServer; }
		}

		protected override void DoStart()
		{
			InitServerSelectCombobox();
		}

		public void OnClickBtnProceed()
		{
			SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.StartSessionFrontend);
		}

		private void InitServerSelectCombobox()
		{
			JSONObject result = new JSONObject(_serverList.text);

			foreach (JSONObject info in result["strings"].list)
			{
				_serverNames.Add(info["display_name"].str);
				_serverAddreses.Add(info["value"].str);
			}

			_serverSelection.AddItems(_serverNames.ToArray());

			// Preselects the server whose address matches the current entry point. With no match,
			// IndexOf returns -1 and the first server is used, so the list needs at least one
			// entry.
			int index = _serverAddreses.IndexOf(SpScriptSingleton<PsStartGameManager>.sharedInstance.curEntryPoint);

			if (index == -1)
			{
				index = 0;
			}

			_serverSelection.SelectedIndex = index;

			SetNewSelectedServer(index);

			// The handler is attached only after the initial selection, so setting SelectedIndex
			// above does not reach it.
			_serverSelection.OnSelectionChanged += OnComboboxSelectionChanged;
		}

		private void OnComboboxSelectionChanged(StyledItem item)
		{
			SetNewSelectedServer(_serverSelection.SelectedIndex);
		}

		private void SetNewSelectedServer(int index)
		{
			// Subscribing before the address is set up means the completion event that unlocks the
			// screen can be heard.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_get_entrypoint_complete", OnGetEntryPointComplete);

			Lock();

			UpdateLabelsWithSelectedServerIndex(index);

			SpScriptSingleton<PsStartGameManager>.sharedInstance.SetupNewEntryPointAddress(_serverAddreses[index]);
		}

		private void UpdateLabelsWithSelectedServerIndex(int index)
		{
			_selectedServerName.text = _serverNames[index];
			_selectedServerAddr.text = _serverAddreses[index];
		}

		private void OnGetEntryPointComplete(SpEventParam param)
		{
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_get_entrypoint_complete", OnGetEntryPointComplete, true);

			Unlock();
		}
	}
}
