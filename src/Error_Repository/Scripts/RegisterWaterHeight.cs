/*
 * Publishes this object's y position as the global shader float _SeaWaterHeight, _TownWaterHeight
 * or both, selected by flags. A value is pushed only when y differs from the last pushed one,
 * which starts at 0.
 */
using UnityEngine;

namespace DraroZo.Avatar {
	public class RegisterWaterHeight : AvatarMonoBehaviour {
		[EnumFlags]
		[SerializeField]
		private WaterType _waterType;

		private float _registeredHeight;

		private void Update() {
			if(transform.position.y != _registeredHeight) {
				_registeredHeight = transform.position.y;
				if ((_waterType & WaterType.SEA) != 0) {
					Shader.SetGlobalFloat("_SeaWaterHeight", _registeredHeight);
				}
				if ((_waterType & WaterType.TOWN) != 0) {
					Shader.SetGlobalFloat("_TownWaterHeight", _registeredHeight);
				}
			}
		}

		[System.Flags]
		enum WaterType {
			TOWN = 1 << 0,
			SEA = 1 << 1
		}
	}
}
