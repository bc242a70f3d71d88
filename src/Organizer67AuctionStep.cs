/*
 * Records one bidding step of a lot's auction: its number, start price, step percent and amount,
 * resulting price, time and bidding applicant.
 */
using System;

[Serializable]
public class Organizer67AuctionStep
{
    public int AuctionStepId { get; set; }
    public int StepNum { get; set; }
    public decimal StartPrice { get; set; }
    public decimal StepPerc { get; set; }
    public decimal StepPrice { get; set; }
    public decimal Price { get; set; }
    public DateTime Time { get; set; }
    public int? ApplicantId { get; set; }
    public int? ApplicantType { get; set; }
}
