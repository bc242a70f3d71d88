/*
 * Holds one applicant of a lot: its number within the lot, name, type, attendance and admission
 * flags.
 */
using System;

[Serializable]
public class Organizer67Applicant
{
    public int Id { get; set; }
    public virtual ApplicantType ApplicantType { get; set; }
    public int ApplicantNumInLot { get; set; }
    public string Name { get; set; }
    public bool Attended { get; set; }
    public bool Allowed { get; set; }
}
