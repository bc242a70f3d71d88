/*
 * Tracks whether the tutorial should show, in the same User.db. Save writes a record with Tutorial
 * false. Load returns the stored flag, or true when no record exists, so the tutorial shows until
 * Save has run.
 */
using UnityEngine;
using SQLite4Unity3d;

public class SaveLoadTutorial { //таблицы в БД создаются автоматически при первом вызове функции для соответствующей таблицы
    public static bool loadTutorial = true;
    private DataService ds;

    public SaveLoadTutorial () {
        ds = new DataService(SaveLoadUser.userDB);
        ds.CreateTutorialTable();
    }

    public void Save() {
        UserTutorial tutorial = new UserTutorial();

        tutorial.Tutorial = false;

        ds.UpdateUserTutorial(tutorial);
    }

    public bool Load () {
        UserTutorial tutorial = ds.GetUserDataTutorial();
        if (tutorial != null) {
            return tutorial.Tutorial;
        }
        return true;
    }
}
