/*
 * SQLite table row holding a step rate, keyed by an auto-increment Id.
 */
using SQLite4Unity3d;
using UnityEngine;

public class UserSettings
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public decimal StepRate { get; set; }
}
