/*
 * Kinds of applicant, with fixed numeric values from 0 to 2.
 */
using UnityEngine;

[System.Serializable]
public enum ApplicantType {
    Applicant = 0, // юрлицо
    ApplicantIndivid = 1, // Физ. лицо
    ApplicantIndividFirm = 2 // ИП
}
