/*
 * Holds app-wide data: app data parsed from a serialized text asset in DoLoad and client custom
 * data created in DoPostLoad, both exposed as read-only properties.
 */
using Belvatix.Global;
using UnityEngine;

namespace ValbeZo {
	internal class PsGlobalData : SpScriptGlob<PsGlobalData> {
		public PsAppData appData { get { return _appData; } }
		public PsClientCustomData clientCustomData { get { return _clientCustomData; } }

		[SerializeField] TextAsset _appDataTextAsset;

		PsAppData _appData;
		PsClientCustomData _clientCustomData;

		public PsGlobalData() {
		}

		#region 'internal' methods

		protected override void DoLoad() {
			// _appDataTextAsset must be assigned, because its text is read here.
			_appData = new PsAppData(_appDataTextAsset.text);
		}

		protected override void DoPostLoad() {
			_clientCustomData = new PsClientCustomData();
		}

		#endregion
	}
}
