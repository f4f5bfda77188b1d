/*
 * Sends UI press and axis events to one of two CrossPlatformInputManager names. It picks inputOne
 * when a local player exists without a weapon, and inputTwo otherwise.
 */
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
	public class ConditionalInputSelector : MonoBehaviour
	{
		public string inputOne;
		public string inputTwo;
		private string lastDownName;

		string Name()
		{
			return !InputCondition() ? inputTwo : inputOne;
		}

		bool InputCondition()
		{
			return PlayerCharacter.localInstance != null && !PlayerCharacter.localInstance.hasWeapon;
		}

		public void SetDownState()
		{
			string inputName = Name();
			lastDownName = inputName;
			CrossPlatformInputManager.SetButtonDown(inputName);
		}



		public void SetUpState()
		{
			// A release uses the name stored at the last press, so a weapon change mid-press still
			// releases the input that was pressed. Before any press it falls back to the current
			// name.
			if(lastDownName == null)
			{
				lastDownName = Name();
			}
			CrossPlatformInputManager.SetButtonUp(lastDownName);
		}


		public void SetAxisPositiveState()
		{
			CrossPlatformInputManager.SetAxisPositive(Name());
		}


		public void SetAxisNeutralState()
		{
			CrossPlatformInputManager.SetAxisZero(Name());
		}


		public void SetAxisNegativeState()
		{
			CrossPlatformInputManager.SetAxisNegative(Name());
		}
	}
}
