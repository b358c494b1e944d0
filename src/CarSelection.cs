/*
 * Holds one car model's name and its configuration of color, wheels and powerup, and keeps that
 * configuration in PlayerPrefs as JSON under a key built from the model name. The first
 * constructor loads the saved JSON and passes it through ApplyConfiguration. ApplyConfiguration
 * accepts only components that GameDataManager's catalogs list as unlocked, and saves the result
 * whenever anything was accepted. The copy constructor overlays chosen fields onto another
 * selection's configuration without unlock checks or saving.
 */
using UnityEngine;
using PlayerDataModels;

public class CarSelection
{
    private string mModelName;
    private CarConfiguration mConfiguration;

    public CarSelection(string modelName)
    {
        mModelName = modelName;

        // Loading needs the active GameDataManager, because ApplyConfiguration reads its catalogs;
        // otherwise the configuration keeps its default value.
        if (SingletonDataObject<GameDataManager>.Active) {
            if (!string.IsNullOrEmpty(modelName)) {
                string configString = GetConfigString();
                CarConfiguration config = CarConfiguration.FromJsonString(configString);
                // When any saved component is accepted, ApplyConfiguration writes the
                // configuration straight back to the same key.
                ApplyConfiguration(ref config);
            }
        }
    }

    /// <summary>
    /// Each null or empty field of configOverwrite leaves the source's value in place; for example,
    /// an overwrite with only wheels set changes just the wheels.
    /// </summary>
    public CarSelection(CarSelection carSelection, CarConfiguration configOverwrite)
    {
        mModelName = carSelection.mModelName;
        CarConfiguration config = carSelection.configuration;
        if (!string.IsNullOrEmpty(configOverwrite.color)) {
            config.color = configOverwrite.color;
        }
        if (!string.IsNullOrEmpty(configOverwrite.wheels)) {
            config.wheels = configOverwrite.wheels;
        }
        if (!string.IsNullOrEmpty(configOverwrite.powerup)) {
            config.powerup = configOverwrite.powerup;
        }

        mConfiguration = config;
    }

    public string modelName
    {
        get {
            return mModelName;
        }
    }

    public CarConfiguration configuration
    {
        get {
            return mConfiguration;
        }
        set {
            mConfiguration = value;
        }
    }

    /// <summary>
    /// Example: model name "Racer" gives the key "cars.racer.config"; lowercasing makes keys
    /// independent of the name's case.
    /// </summary>
    private string GetConfigKey()
    {
        if (string.IsNullOrEmpty(modelName)) { return null; }

        return "cars." + modelName.ToLower() + ".config";
    }

    private string GetConfigString()
    {
        string configKey = GetConfigKey();
        if (configKey == null) { return null; }

        return PlayerPrefs.GetString(configKey);
    }

    private void SetConfigString(string value)
    {
        string configKey = GetConfigKey();
        if (configKey != null) {
            PlayerPrefs.SetString(configKey, value);
        }
    }

    /// <summary>
    /// Each accepted component is copied into mConfiguration and set to null in the caller's
    /// config, so the fields still non-null on return are the rejected ones; the result tells
    /// whether anything was accepted.
    /// </summary>
    public bool ApplyConfiguration(ref CarConfiguration config)
    {
        // Test if any of the three components have changed
        bool changed = false;

        // COLOR
        if (SingletonDataObject<GameDataManager>.Active.PlayerCars != null) {
            PlayerCar car = SingletonDataObject<GameDataManager>.Active.PlayerCars.FindObject(mModelName);
            if (car != null) {
                // Colors are looked up among the materials of this model's own unlockable entry,
                // so a color unlocked for another car is rejected.
                UnlockableCarInfo.CarMaterial mat = car.unlockable.GetMaterial(config.color);
                if (mat != null) {
                    if (Unlockable.IsUnlocked(mat)) {
                        mConfiguration.color = config.color;
                        config.color = null;
                        changed = true;
                    }
                }
            }
        }

        // WHEELS
        if (SingletonDataObject<GameDataManager>.Active.Wheels != null) {
            WheelMesh wheel = SingletonDataObject<GameDataManager>.Active.Wheels.FindObject(config.wheels);
            if (wheel != null && Unlockable.IsUnlocked(wheel.info)) {
                mConfiguration.wheels = config.wheels;
                config.wheels = null;
                changed = true;
            }
        }


        // POWERUPS
        if (SingletonDataObject<GameDataManager>.Active.PowerUps != null) {
            PowerUpInfo powerup = SingletonDataObject<GameDataManager>.Active.PowerUps.FindObject(config.powerup);
            if (powerup != null && Unlockable.IsUnlocked(powerup)) {
                mConfiguration.powerup = config.powerup;
                config.powerup = null;
                changed = true;
            } else {
                // When the powerup is the empty string and matches no unlocked catalog entry, the
                // stored powerup is set to the empty string as well.
                if (config.powerup == string.Empty) {
                    mConfiguration.powerup = string.Empty;
                    config.powerup = null;
                    changed = true;
                }
            }
        }

        if (changed) {
            SetConfigString(mConfiguration.ToJsonString());
        }

        return changed;
    }
    
    public PlayerCar playerCarPrefab {
        get { return SingletonDataObject<GameDataManager>.Active.PlayerCars.GetObjectOrDefault(modelName); }
    }
}
