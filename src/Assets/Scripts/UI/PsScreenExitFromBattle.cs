using UnityEngine;

namespace ValbeZo
{
	/// <summary>
	/// Msgbox for confirm game play auto loose when user want exit to fish choice or SQ choice screen
	/// </summary>
	internal class PsScreenExitFromBattle : PsUiScreen
	{
        public override PsUiScreen.Type type
        {
            get
            {
                return PsUiScreen.Type.ExitFromBattle;
            }
        }
	
		private System.Action _onExitConfirm;
		private System.Action _onExitCancel;
		
		public void Setup(System.Action onExitConfirm, System.Action onExitCancel)
		{
			_onExitConfirm = onExitConfirm;
			_onExitCancel = onExitCancel;
		}

        /// <summary>
        /// The hardware back button acts as cancel.
        /// </summary>
        protected override void DoPressBackBtn()
        {
            OnBtnClickCancel();
        }
        
		public void OnBtnClickExitConfirm()
		{
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			// The callback runs after this screen is popped.
			PsUiController.StPopScreen();
			
			// Setup must have supplied both callbacks, because they are invoked without a null
			// check.
			_onExitConfirm();
		}
		
		public void OnBtnClickCancel()
		{
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			PsUiController.StPopScreen();
			
			_onExitCancel();
		}
	}
}
