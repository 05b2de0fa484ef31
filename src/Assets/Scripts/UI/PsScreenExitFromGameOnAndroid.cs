/*
 * Confirmation screen for leaving the game. Setup stores the confirm and cancel callbacks, and the
 * back button acts as cancel.
 */
using UnityEngine;

namespace ValbeZo
{
	internal class PsScreenExitFromGameOnAndroid : PsUiScreen
	{
        public override PsUiScreen.Type type
        {
            get
            {
                return PsUiScreen.Type.ExitFromGameOnAndroid;
            }
        }
	
		private System.Action _onExitConfirm;
		private System.Action _onExitCancel;
		
		public void Setup(System.Action onExitConfirm, System.Action onExitCancel)
		{
			_onExitConfirm = onExitConfirm;
			_onExitCancel = onExitCancel;
		}

        protected override void DoPressBackBtn()
        {
            OnBtnClickCancel();
        }
        
		public void OnBtnClickExitConfirm()
		{
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			// The screen is popped before the callback runs. The confirm callback is called
			// without a null check, so Setup must supply it; the cancel callback may be null.
			PsUiController.StPopScreen();
			
			_onExitConfirm();
		}
		
		public void OnBtnClickCancel()
		{
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			PsUiController.StPopScreen();
			
			if (_onExitCancel != null)
				_onExitCancel();
		}
	}
}
