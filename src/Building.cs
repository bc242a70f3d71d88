/*
 * Holds one lot in memory with its number, description, price, area and finished flag. The
 * constructor starts the applicant and auction-step collections empty, so both can be filled
 * without null checks.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Building
{
    public int BuildingId { get; set; }
    public int LotNum { get; set; }
    public string Description { get; set; }
    public decimal? Price { get; set; }
    public decimal? Space { get; set; }
    public virtual ICollection<Organizer67Applicant> Applicants { get; set; }
    public virtual ICollection<Organizer67AuctionStep> AuctionSteps { get; set; }
    public bool Finished { get; set; }

    public Building()
    {
        Applicants = new List<Organizer67Applicant>();
        AuctionSteps = new List<Organizer67AuctionStep>();
    }
}
