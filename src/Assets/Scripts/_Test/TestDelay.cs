/*
 * A test button with two inspector floats and an empty click handler.
 */
using UnityEngine;
using Belvatix;
using Belvatix.Global;

class TestDelay : SpTestBtnAction
{
	// ====== FIELDS
	[SerializeField]
	private		float		_average;
	[SerializeField]
	private		float		_error;

	// ====== OVERRIDED METHODS
	protected override void DoBtnClick ()
	{
	}
}
