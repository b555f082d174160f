/*
 * Holds one ItemTM for a detail page, titled by its Id (null when there is no item).
 */
using AlviNor.Models;

namespace AlviNor.ViewModels
{
    public class ItemTMDetailViewModel : BaseViewModel
    {
        public ItemTM Item { get; set; }

        public ItemTMDetailViewModel(ItemTM item = null)
        {
            Title = item?.Id;
            Item = item;
        }
    }
}
