/*
 * Base for debug buttons: on Awake it hooks the subclass's DoBtnClick to the required Button's
 * click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Belvatix
{
    /// <summary>A debug button: its click runs DoBtnClick.</summary>
    [RequireComponent(typeof(Button))]
    abstract class SpTestBtnAction : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(DoBtnClick);
        }

        protected abstract void DoBtnClick();
    }
}
