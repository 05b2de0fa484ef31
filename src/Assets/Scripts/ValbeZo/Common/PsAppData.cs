/*
 * Parses an app data string, keeps its AppData node, and serves client version strings and
 * supported protocol versions from it. The first supported protocol version is fixed at
 * construction. Server version and name read "not_set" until a server-info reply arrives through
 * the dispatcher and overwrites them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belvatix;
using Belvatix.Global;
using Belvatix.Network;

namespace ValbeZo {
	internal class PsAppData {
		SpDataModel _appDataModel = null;

		/// <summary>
		/// Placeholders returned by serverVersion, serverName and serverVersionFull until
		/// OnGotServerInfo runs.
		/// </summary>
		string _serverVersion = "not_set";
		string _serverName = "not_set";

		public string appVersionMarketing { 
			get {
				return _appDataModel.Get<string>("sClientVersionMarketing");
			}
		}

		public string appVersionDev {
			get {
                string version = string.Empty;
                // Always reads the Android dev version key.
                version = _appDataModel.Get<string>("sClientVersionDevAndroid");
				return version;
			}
		}

		public string appVersionFull {
			get {
				return string.Format("{0} ({1})", appVersionMarketing, appVersionDev);
			}
		}

		public string appProtocolVersion { get; private set; }

		public IList<SpDataModel> appSupportedProtocolVersions {
			get { 
				return _appDataModel.GetList("ProtocolVersionSet");
			}
		}

		public string serverVersion {
			get {
				return _serverVersion;
			}
		}

		public string serverName {
			get {
				return _serverName;
			}
		}

		public string serverVersionFull {
			get {
				return string.Format("{0} ({1})", serverVersion, serverName);
			}
		}

		public PsAppData(string dataString) {
			_appDataModel = SpDataModel.Parse(dataString).Get<SpDataModel>("AppData");

			// Takes the first listed entry, so an empty ProtocolVersionSet makes the constructor
			// throw.
			appProtocolVersion = appSupportedProtocolVersions[0].Get<string>("Value");

			SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_request_server_info", OnGotServerInfo);
		}

        void OnGotServerInfo(SpEventParam param) {
			SpAction action = param.GetValue<SpAction>("reply");
			SpDataModel data = action.data;
            _serverVersion = data.Get<string>("sVersion");
            _serverName = data.Get<string>("sName");
		}
	}
}
