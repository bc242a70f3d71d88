/*
 * Defines two more tables, for lots and their applicants, whose keys SQLite4Unity3d numbers
 * automatically on insert. Applicants refer to their lot through the indexed BuildingId.
 */
using SQLite4Unity3d;

public class BuildingLotAI
{
    /*ключ*/
    [PrimaryKey, AutoIncrement]
    public int BuildingId { get; set; }

    public int LotNum { get; set; }

    public string Description { get; set; }

    public decimal? Price { get; set; }
}

public class ApplicantAI
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; } //первичный ключ

    public int ApplicantNumInLot { get; set; }

    public string Name { get; set; }

    public bool Rightholder { get; set; }

    /*ключ*/
    [Indexed]
    public int BuildingId { get; set; }
}
