/*
 * Holds one organizer's auction data in memory with its buildings. The constructor starts the
 * building collection empty, so lots can be added without a null check.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Organizer67
{
    public int Id { get; set; }

    public string Name { get; set; }

    public DateTime? AuctionDateTime { get; set; }
    public virtual ICollection<Building> Buildings { get; set; }

    public bool selected { get; set; }

    /*инициалиируем навигационное свойство*/
    public Organizer67()
    {
        Buildings = new List<Building>();
    }
}
