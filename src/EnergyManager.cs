/*
 * Counts down to the next energy gain for the selected vehicle, and each countdown that runs out
 * adds 10 energy. OnStart loads the saved countdown and credits time passed, Update counts down
 * while isActive is set, and Save writes the countdown back along with the current UTC time.
 */
using UnityEngine;

public class EnergyManager : MonoBehaviour
{
	protected float energyValue;
	public bool isActive;

    // seconds for energy unit
    public float secondsForEnergyUnit = 60f;
    public float secondsForEnergyUnitWhenClosed = 600f;
	
	void Awake()
	{
		isActive = false;
	}
	
	public void OnStart(long timePassed = -1)
	{
		Load();
        float hpGain = 0f;

        // Convert remaining time (>600 sec) in hp given.
        if (timePassed > 0)
        {
            // Example: timePassed 1500 and a loaded countdown of 100 give amount 2, hpGain 20 and
            // 300 seconds left. Then 100 - 300 is negative, so the branch below adds 10 more and
            // sets the countdown to 600 - 200 = 400.
            int amount = Mathf.FloorToInt(timePassed / 60f / 10f);
            hpGain = 10f * amount;
            timePassed -= (long)(amount * 60f * 10f);
        }
	
		if (energyValue - timePassed < 0)
		{
            hpGain += 10f;
            energyValue = secondsForEnergyUnitWhenClosed + (energyValue - timePassed);
		}
		else
		{
			energyValue = Mathf.Clamp(energyValue - timePassed, 0, secondsForEnergyUnitWhenClosed);
		}

        GameCore.Instance.IncreaseVehicleEnergy(hpGain);

        int val = GameCore.Instance.showRoom.GetVehicleInfo(GameCore.Instance.showRoom.selectedVehicle.id)._energy;

        // A vehicle already at 100 energy starts a fresh countdown.
        if (val == 100)
        {
            Reset();
        }
	}
	
	void Update()
	{
		if (isActive)
		{
			int val = GameCore.Instance.showRoom.GetVehicleInfo(GameCore.Instance.showRoom.selectedVehicle.id)._energy;
			if (val < 100)
			{
				float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
				energyValue -= deltaTime;
				// Only one unit is granted per crossing, and any overshoot below zero is dropped
				// instead of being carried over.
				if (energyValue < 0)
				{
                    energyValue = secondsForEnergyUnit;
                    GameCore.Instance.IncreaseVehicleEnergy(10f);
				}
			}
		}
	}
	
	public float GetTimeForNextIncrease(string _vehicleId)
	{
		return energyValue;
	}
	
	public int GetTimeForCarFixed(string _vehicleId)
	{
		int res = -1;

		int val = GameCore.Instance.showRoom.GetVehicleInfo(_vehicleId)._energy;
		
		if (val < 100)
        {
            // Example: energy 70 with a countdown of 30 gives 30 + ceil(20 / 10) * 600 = 1230
            // seconds, using the closed rate for every later unit. At 100 or more the result is
            // -1.
            res = Mathf.CeilToInt(energyValue + Mathf.CeilToInt(Mathf.Clamp(100 - val - 10, 0, 100) / 10f) * secondsForEnergyUnitWhenClosed);
		}

		return res;
	}
	
	void Load()
	{
        energyValue = EncryptedPlayerPrefs.GetFloat("energyValue", secondsForEnergyUnit);
	}
	
	public void Save()
	{
		string currentDate = System.DateTime.UtcNow.ToString();
		EncryptedPlayerPrefs.SetString("time", currentDate);
		EncryptedPlayerPrefs.SetFloat("energyValue", energyValue);
	}
	
	public void Reset()
	{
        energyValue = secondsForEnergyUnit;
    }

    public void SetEnergyForDebug(int val)
    {
        energyValue = val;
        Save();
    }
    
	public void ActivateEnergyManager()
	{
		isActive = true;
	}

	public void DeactivateEnergyManager()
	{
		isActive = false;
	}
	
	public void AddVehicle(string _vehicleId)
	{
	}
	
	public void RemoveVehicle(string _vehicleId)
	{
	}
}
