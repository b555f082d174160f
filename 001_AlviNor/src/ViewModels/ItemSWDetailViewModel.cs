/*
 * Holds one ItemSW for a detail page, titled by its Id, with a fixed list of operating modes to
 * choose from.
 */
using System.Collections.Generic;
using AlviNor.Models;

namespace AlviNor.ViewModels
{
    public class ItemSWDetailViewModel : BaseViewModel
    {
        public ItemSW Item { get; set; }
        public List<string> Modes { get; set; }
        public string selectedMode { get; set; }

        public ItemSWDetailViewModel(ItemSW item = null)
        {
            // A null item gives a null title instead of an exception.
            Title = item?.Id;
            Item = item;
            Modes = new List<string>() { "Interruttore", "Pulsante (2 secondi)", "Pulsante (5 secondi)", "Pulsante (10 secondi)" };
        }
    }
}
