/*
 * Persists the login in User.db. The constructor makes sure the user table exists. Save copies the
 * token fields into a new record and also sets UserLogin.Token. Load restores the token and its
 * expiry into UserLogin, or calls ClearData when the stored token is empty.
 */
using UnityEngine;
using SQLite4Unity3d;

public class SaveLoadUser {
    public static readonly string userDB = "User.db";
    private DataService ds;

    public SaveLoadUser () {
        ds = new DataService(userDB);
        ds.CreateUserTable();
    }

    public void Save (UserData userModel) {
        UserData user = new UserData();

        user.Token = userModel.Token;
        user.Email = userModel.Email;
        user.IssueDate = userModel.IssueDate;
        user.ExpirationDate = userModel.ExpirationDate;

        UserLogin.Token = user.Token;

        ds.UpdateUserData(user);
    }

    public void ClearData () {
        ds.DeleteUserData();
    }

    public void Load () {
        UserData user = ds.GetUserData();
        if (!string.IsNullOrEmpty(user.Token)) {
            UserLogin.Token = user.Token;
            UserLogin.ExpirationDate = user.ExpirationDate;
        } else {
            ClearData();
        }
    }
}
