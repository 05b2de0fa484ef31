/*
 * Help screen that places a swipe-help instance under itself when it starts. The back button pops
 * the screen.
 */
using Belvatix.Global;
using UnityEngine;

namespace ValbeZo
{
	internal class PsScreenHowToPlay : PsUiScreen
	{
		[SerializeField]
		private PsSwipeHelps _swipeHelpsPrefab;

		public override PsUiScreen.Type type => PsUiScreen.Type.HowToPlay;

		protected override void DoStart()
		{
			GameObject gameObject = Object.Instantiate(_swipeHelpsPrefab).GetComponent<PsSwipeHelps>().gameObject;
			gameObject.transform.SetParent(base.transform);
			// Unit scale here, and the zero sizeDelta after it, make the help match the parent
			// rect when its anchors stretch.
			gameObject.transform.localScale = Vector3.one;
			((RectTransform)gameObject.transform).sizeDelta = Vector2.zero;
		}

		protected override void DoPressBackBtn()
		{
			SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
		}
	}
}
