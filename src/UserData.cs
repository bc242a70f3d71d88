using SQLite4Unity3d;
using System;
using UnityEngine;

/// <summary>
/// Saved login row; SQLite assigns Id on insert, so leave it zero for new rows.
/// </summary>
public class UserData
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Token { get; set; }
    public string Email { get; set; }
    public DateTime IssueDate { get; set; }
    public DateTime ExpirationDate { get; set; }
}
