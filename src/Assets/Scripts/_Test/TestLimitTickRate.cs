/*
 * A click sends the on_need_gs_limit_tickrate event through the global dispatcher, with the
 * inspector tick rate (default 15) under tick_rate_to_request.
 */
using UnityEngine;
using Belvatix;
using Belvatix.Global;

class TestLimitTickRate : SpTestBtnAction
{
	// ====== FIELDS
	[SerializeField]
	private		int		_tickRateToRequest	= 15;

	// ====== OVERRIDED METHODS
	protected override void DoBtnClick ()
	{
		SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_gs_limit_tickrate", "tick_rate_to_request", _tickRateToRequest);
	}
}
