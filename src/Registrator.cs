/*
 * Defines the SQLite4Unity3d tables of the local store: organizers, building lots, applicants,
 * auction steps and a temporary copy of the steps. Lots point to their organizer, and applicants
 * and steps point to their lot, through indexed integer keys rather than object references.
 * Organizer and BuildingLot keys are set by the caller, while the other tables number their rows
 * automatically.
 */
using SQLite4Unity3d;
using System;

public class Organizer
{
    [PrimaryKey]
    public int Id { get; set; }

    public string Name { get; set; }

    public DateTime? AuctionDateTime { get; set; }
}

public class BuildingLot
{
    [PrimaryKey]
    public int BuildingId { get; set; }

    public int LotNum { get; set; }

    public string Description { get; set; }

    public decimal? Price { get; set; }

    /*Индекс площади лота*/
    public decimal? Space { get; set; }

    /*ключ*/
    [Indexed]
    public int OrganizerId { get; set; }
}

public class Applicant
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; } //первичный ключ

    /// <summary>
    /// ApplicantId is stored apart from the auto-numbered Id, which only identifies the row itself.
    /// </summary>
    public int ApplicantId { get; set; }

    public int ApplicantType { get; set; }

    public int ApplicantNumInLot { get; set; }

    public bool Attended { get; set; }

    public bool Allowed { get; set; }

    public bool Rightholder { get; set; }

    public string Name { get; set; }

    /*ключ*/
    [Indexed]
    public int BuildingId { get; set; }
}

public class AuctionStep
{
    [PrimaryKey, AutoIncrement]
    public int AuctionStepId { get; set; }

    public int StepNum { get; set; }

    public decimal StartPrice { get; set; }

    public decimal StepPerc { get; set; }

    public decimal StepPrice { get; set; }

    public decimal Price { get; set; }

    public DateTime Time { get; set; }

    /*ключи*/
    [Indexed]
    public int? ApplicantId { get; set; }

    public int? ApplicantType { get; set; }

    [Indexed]
    public int BuildingId { get; set; }
}

public class AuctionTemp
{
    [PrimaryKey, AutoIncrement]
    public int AuctionStepId { get; set; }

    public int StepNum { get; set; }

    public decimal StartPrice { get; set; }

    public decimal StepPerc { get; set; }

    public decimal StepPrice { get; set; }

    public decimal Price { get; set; }

    public DateTime Time { get; set; }

    /*ключи*/
    [Indexed]
    public int? ApplicantId { get; set; }

    public int? ApplicantType { get; set; }

    [Indexed]
    public int BuildingId { get; set; }

    /// <summary>
    /// CurrentData flags a row in the temporary step table. It is the only column AuctionTemp adds
    /// to AuctionStep's.
    /// </summary>
    public bool CurrentData { get; set; }
}
