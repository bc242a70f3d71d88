/*
 * SQLite table row holding a tutorial flag, keyed by an auto-increment Id.
 */
using SQLite4Unity3d;
using UnityEngine;

public class UserTutorial
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public bool Tutorial { get; set; }
}
