/*
 * Icon for one ability. Init looks up the given BoostType in the inspector-filled table of type
 * and sprite pairs, then shows the first matching sprite at its native size.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Иконки способностей
/// </summary>
namespace ValbeZo
{
	class PsAbilkaMainMenu : MonoBehaviour
	{
		public BoostType boostType { get; private set; }

		/// <summary>
		/// Ассоциация <boostType, sprite иконка> 
		/// </summary>
		[Serializable]
		private class AsssociationsClassNameWithIcon
		{
			[SerializeField]
			private BoostType _boostType = BoostType.AnyBoost;
			public BoostType boostType { get { return _boostType; } }

			[SerializeField]
			private Sprite _iconSprite = null;
			public Sprite iconSprite{get { return _iconSprite; }}		
		}

		[SerializeField]
		private Image _icon = null;
		[SerializeField]
		private AsssociationsClassNameWithIcon[] _icons;

		public void Init(BoostType boostType)
		{
            // With no matching entry the previous sprite stays in place, yet boostType is still
            // updated below.
            for (int i = 0; i < _icons.Length; ++i)
			{
			    if (_icons[i].boostType == boostType)
			    {
			        _icon.sprite            = _icons[i].iconSprite;
			        _icon.SetNativeSize();
			        break;
			    }
			}
				
			this.boostType = boostType;
		}

		public Image icon
		{
			get { return _icon; }
		}
	}
}
