/*
 * Keeps the bid step in User.db. LoadSettings returns the stored value, but when there is no
 * record or the value is zero it writes 1 and returns it, so callers never get 0. For example, a
 * saved 0 becomes 1 on the next load.
 */
using UnityEngine;
using SQLite4Unity3d;

public class AuctionSettings {
    private DataService ds;

    public AuctionSettings () {
        ds = new DataService(SaveLoadUser.userDB);
        ds.CreateAuctionSettingsTable();
    }

    public void SaveSettings (decimal stepRate) {
        UserSettings settings = new UserSettings();

        settings.StepRate = stepRate;

        ds.UpdateUserAuctionSettings(settings);
    }

    private void ClearSettings () {
        ds.DeleteUserAuctionSettings();
    }

    public decimal LoadSettings () {
        UserSettings settings = ds.GetUserAuctionSettings();
        if (settings != null && settings.StepRate != 0) {
            return settings.StepRate;
        } else {
            UserSettings defaultSettings = new UserSettings();
            defaultSettings.StepRate = 1;
            ds.UpdateUserAuctionSettings(defaultSettings);
            return defaultSettings.StepRate;
        }
    }
}
