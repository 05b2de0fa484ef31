/*
 * Displays a title and message set through Setup and reports the OK press through an optional
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	/// <summary>
	/// Msgbox just display message. OK btn only
	/// </summary>
	internal class PsScreenMessagebox : PsUiScreen
	{
        public override PsUiScreen.Type type
        {
            get
            {
                return PsUiScreen.Type.Messagebox;
            }
        }
	
		[SerializeField]
		private Text _textTitle;
		[SerializeField]
		private Text _textMessage;
		private System.Action _onMessageboxClosed;
		
		public void Setup(string title, string message, System.Action onMessageboxClosed = null)
		{
			_textTitle.text = title;
			_textMessage.text = message;
			_onMessageboxClosed = onMessageboxClosed;
		}
		
		public void OnBtnClickOk()
		{
			// Pops the screen first, then runs the callback if one was given.
			PsUiController.StPopScreen();
			if (_onMessageboxClosed != null)
				_onMessageboxClosed();
		}
	}
}
